/*
 * Reads a board's thread list. The board URL is parsed once in the constructor. GetNewList
 * downloads the subject listing as Shift_JIS and turns each matching line into a BbsThreadItem
 * with a thread URL, number, decoded title, post count and Ikioi value, caching each raw title
 * under its thread URL. GetInfo builds the ChBbsInfo lazily on first use, and GetNewList resets
 * its CurrentNo and counts it up as the running item number. Posting is not supported: IsKakikomi
 * is false and Kakikomi throws.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Bbs.Net;

#endregion

namespace Bbs.Ch
{
    /// <summary>
    /// 【????】
    /// 掲示板実装
    /// </summary>
    public class ChBoard : IBbs, IDisposable
    {
        #region フィールド

        /// <summary>
        /// Parsed form of the board URL given to the constructor; every URL this class builds comes
        /// from its Domain and Board.
        /// </summary>
        protected ChUrlParse _urlParse;

        /// <summary>
        /// Created on the first GetInfo call and reused afterwards, so the CurrentNo written by
        /// GetNewList is seen by any caller holding the returned info.
        /// </summary>
        protected ChBbsInfo ___info;

        #endregion

        #region プロパティ

        /// <summary>
        /// URL
        /// </summary>
        public string Url { get { return _urlParse.GetBoradUrl();  } }

        /// <summary>
        /// 利用可能な場合は true
        /// </summary>
        public bool IsEnabled { get { return _urlParse.IsEnabled; } }

        /// <summary>
        /// 掲示板の種類
        /// </summary>
        public BbsType Type { get { return BbsType.Ch; } }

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
        public ChBoard(string url)
        {
            // false selects board parsing, so Thread stays null and IsEnabled depends only on a
            // board name being found.
            _urlParse = new ChUrlParse(url, false);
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
        public virtual IBbsInfo GetInfo()
        {
            if (___info == null)
            {
                ___info = new ChBbsInfo(_urlParse);
                // The constructor looked the title up under the URL as given; this replaces it
                // with the title cached under the rebuilt board URL, the same form ChRoot.GetList
                // stores menu names under, so a subject.txt URL and a plain board URL resolve to
                // the same name.
                ___info.Title = ChRoot.FindTitle(_urlParse.GetBoradUrl());
            }
            return ___info;
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        /// <returns></returns>
        public List<IBbsItem> GetList()
        {
            // A board listing is always fetched whole, so the full list and the differential list
            // are the same call.
            return GetNewList();
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        /// <returns></returns>
        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo();
            // Numbering restarts on every fetch, so threads are numbered from 1 in listing order
            // each time.
            info.CurrentNo = 0;

            // 取得データ
            var url = _urlParse.GetBoradDatUrl();
            var response = BbsNet.GetBbs(url, Encoding.GetEncoding("SJIS"));
            var data = response.ContentData;

            // 返却データ
            List<IBbsItem> result = new List<IBbsItem>();
            foreach (var line in data.Split('\n'))
            {
                // 空行の場合
                if (line.NoneValue()) continue;

                // スレッド行から抽出
                var match = line.Match(@"^(.*?)\.dat<>(.*) \((.*?)\)$");

                // スレッドがない場合
                if (!match.Success) continue;

                // The number is taken before the ad check, so a skipped ad thread still uses a
                // number and the returned items can have gaps in No.
                info.CurrentNo++;
                int no = info.CurrentNo;
                string threadId = match.Groups[1].ToString();
                string title = match.Groups[2].ToString();
                string count = match.Groups[3].ToString();

                // 広告？
                if (Check広告(threadId)) continue;

                // 返却アイテムの作成
                BbsThreadItem item = new BbsThreadItem();
                // The thread URL is built from the board's domain and board name plus the id, not
                // read from the listing.
                item.Url = _urlParse.GetThreadUrl(threadId);
                item.No = no;
                item.Text = title.HtmlDecode();
                // Convert.ToInt32 throws on a count that is not a whole number, which ends the
                // whole fetch.
                item.Count = Convert.ToInt32(count);
                item.Ikioi = item.Count.ParseIkioi(threadId);
                result.Add(item);

                // キャッシュ
                Cache.SetTitle(item.Url, title);
            }

            return result;
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public void Kakikomi(string name, string mail, string text)
        {
            // Posting on a board is not supported; callers can check IsKakikomi, which is false
            // here.
            throw new BbsException();
        }

        /// <summary>
        /// 広告スレッド判別
        /// 現在は ID が 9000000000 より大きい
        /// </summary>
        /// <param name="threadId"></param>
        /// <returns></returns>
        public bool Check広告(string threadId)
        {
            // When Const.AdThreadIgnore is false no thread counts as an ad and the id is not
            // parsed at all.
            if (!Const.AdThreadIgnore) return false;
            double id = Convert.ToDouble(threadId);
            return 9000000000 < id;
        }

        #endregion
    }
}
