/*
 * Provides the top-level menu. GetInfo returns a cached ChBbsInfo for the menu page. GetList
 * downloads that page once, extracts every board link with its name as a numbered BbsThreadItem,
 * and stores each name as the cached title of the board URL, where ChBoard.GetInfo later finds it.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Bbs.Net;

#endregion

namespace Bbs.Ch
{
    /// <summary>
    /// 【????】
    /// ルートデータ
    /// </summary>
    public static class ChRoot
    {
        #region メソッド

        /// <summary>
        /// メニューの取得
        /// </summary>
        public static IBbsInfo GetInfo()
        {
            return Cache.AutoCache<ChBbsInfo>("ChRoot", "GetInfo", () =>
                {
                    // Only the Url of this parse is used by ChBbsInfo, so whether the menu address
                    // parses as a thread does not affect GetList.
                    var parse = new ChUrlParse("http://menu.2ch.net/bbsmenu.html", true);
                    return new ChBbsInfo(parse)
                    {
                        Title = "2ch"
                    };
                });
        }

        /// <summary>
        /// メニューの取得
        /// </summary>
        public static List<BbsThreadItem> GetList()
        {
            // The whole menu is cached, so only the first call downloads it; later menu changes
            // are not seen for the life of the process.
            return Cache.AutoCache<List<BbsThreadItem>>("ChRoot", "", () =>
                {
                    // ベースURL
                    var info = GetInfo();

                    // 取得データ
                    var url = info.Url;
                    var response = BbsNet.GetBbs(url, Encoding.GetEncoding("SJIS"));
                    var data = response.ContentData;

                    // 返却データ
                    List<BbsThreadItem> result = new List<BbsThreadItem>();
                    // Only lines that start with an anchor of the form <A
                    // HREF=board-url>name</A><br> are kept; group 1 is the board URL ending in a
                    // slash and group 2 is its name.
                    foreach (var line in data.Split('\n'))
                    {
                        // 空行の場合
                        if (line.NoneValue()) continue;

                        // URL行から抽出
                        var match = line.Match(@"^<A HREF=(http://.*?\.2ch\.net/\w+?/)>(.*?)</A><br>");

                        // スレッドがない場合
                        if (!match.Success) continue;

                        // 返却アイテムの作成
                        BbsThreadItem item = new BbsThreadItem();
                        // Numbers come from the list size, so they run 1, 2, 3 over matched lines
                        // only, with no gaps for skipped lines.
                        item.No = result.Count + 1;
                        item.Text = match.Groups[2].Value;
                        item.Url = match.Groups[1].Value;
                        // Menu entries carry no post count, so Count and Ikioi are fixed at 0.
                        item.Count = 0;
                        item.Ikioi = 0;
                        result.Add(item);

                        // キャッシュ
                        Cache.SetTitle(item.Url, item.Text);
                    }
                    return result;
                });
        }

        /// <summary>
        /// タイトルの取得
        /// </summary>
        public static string FindTitle(string url)
        {
            // Returns whatever the title cache holds for exactly this URL string, for example a
            // name stored by GetList.
            return Cache.GetTitle(url);
        }

        #endregion
    }
}
