/*
 * Reads a board's thread list. GetNewList downloads the listing as EUC-JP and turns each matching
 * line into a numbered BbsThreadItem. Lines whose thread URL was already taken are dropped. Each
 * title is cached under its thread URL, and the item count is recorded in the lazily built board
 * info. Posting is not supported.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Bbs.Net;

#endregion

namespace Bbs.Livedoor
{
    /// <summary>
    /// 【????】
    /// 掲示板実装
    /// </summary>
    public class LivedoorBoard : IBbs, IDisposable
    {
        #region フィールド

        private LivedoorUrlParse _urlParse;

        /// <summary>
        /// Built on the first GetInfo; building it fetches the board settings, so that first call
        /// waits on the network.
        /// </summary>
        private IBbsInfo ___info;

        #endregion

        #region プロパティ

        /// <summary>
        /// URL
        /// </summary>
        public string Url { get { return _urlParse.GetBoradUrl(); } }

        /// <summary>
        /// 利用可能な場合は true
        /// </summary>
        public bool IsEnabled { get { return _urlParse.IsEnabled; } }

        /// <summary>
        /// 掲示板の種類
        /// </summary>
        public BbsType Type { get { return BbsType.Livedoor; } }

        /// <summary>
        /// 掲示板のモード
        /// </summary>
        public BbsModeType ModeType { get { return BbsModeType.Board; } }

        /// <summary>
        /// 書き込み可能な場合は true
        /// </summary>
        public bool IsKakikomi { get { return false; } }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LivedoorBoard(string url)
        {
            // false selects board parsing, so no thread id is needed for IsEnabled.
            _urlParse = new LivedoorUrlParse(url, false);
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 後始末
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 掲示物情報取得
        /// </summary>
        public IBbsInfo GetInfo()
        {
            if (___info == null)
            {
                ___info = new LivedoorBbsInfo(_urlParse);
            }
            return ___info;
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        /// <returns></returns>
        public List<IBbsItem> GetList()
        {
            return GetNewList();
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        /// <returns></returns>
        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo();
            // Cleared before fetching so a failed download leaves 0; on success it ends equal to
            // the number of items returned.
            info.CurrentNo = 0;

            // 取得データ
            var url = _urlParse.GetBoradDatUrl();
            var data = BbsNet.GetBbs(url, Encoding.GetEncoding("EUC-JP")).ContentData;

            // 返却データ
            List<IBbsItem> result = new List<IBbsItem>();
            foreach (var line in data.Split('\n'))
            {
                // 空行の場合
                if (line.NoneValue()) continue;

                // スレッド行から抽出
                var match = line.Match(@"^(.*?)\.cgi,(.*)\((.*?)\)$");

                // スレッドがない場合
                if (!match.Success) continue;

                // Numbered from the list size, so a skipped duplicate does not use a number.
                int no = result.Count + 1;
                string threadId = match.Groups[1].ToString();
                string threadUrl = _urlParse.GetThreadUrl(threadId);
                string title = match.Groups[2].ToString();
                string count = match.Groups[3].ToString();

                // 返却アイテムの作成
                if (!result.Select(x => x.Url).Contains(threadUrl))
                {
                    // Only the first entry for a thread URL is kept; the check scans all items
                    // added so far.
                    BbsThreadItem item = new BbsThreadItem();
                    item.Url = threadUrl;
                    item.No = no;
                    item.Text = title.HtmlDecode();
                    // Convert.ToInt32 throws on a count that is not a whole number, ending the
                    // fetch.
                    item.Count = Convert.ToInt32(count);
                    item.Ikioi = item.Count.ParseIkioi(threadId);
                    result.Add(item);

                    // キャッシュ
                    Cache.SetTitle(threadUrl, title);
                }
            }

            info.CurrentNo = result.Count;
            return result;
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public void Kakikomi(string name, string mail, string text)
        {
            // Posting on a board is not supported; IsKakikomi is false here.
            throw new BbsException();
        }

        #endregion
    }
}
