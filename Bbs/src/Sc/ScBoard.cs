/*
 * Lists the threads of one 2ch.sc board by downloading its subject.txt in Shift_JIS and turning
 * each matching line into a BbsThreadItem with its URL, title, post count and Ikioi value. Every
 * call reads the full list again, because GetNewList resets the numbering and sends no offset.
 * Titles are written to Cache so thread views can find them. The board's own title comes from the
 * cache that ScRoot.GetList fills. Posting is not offered: IsKakikomi is false and Kakikomi
 * throws.
 */
using System;
using System.Collections.Generic;
using Bbs.Net;

namespace Bbs.Sc
{
    /// <summary>
    /// <br/> 
    /// http://(.*?)\.2ch\.sc/(\w+)/ に対応したスレッド一覧取得クラス。
    /// </summary>
    public class ScBoard : IBbs, IDisposable
    {
        protected ScUrlParse _urlParse;
        protected ScBbsInfo ___info;

        #region IBBs メンバ

        public string Url
        {
            get { return _urlParse.GetBoradUrl(); }
        }
        public bool IsEnabled
        {
            get { return _urlParse.IsEnabled; }
        }
        public BbsType Type
        {
            get { return BbsType.Ch; }
        }
        public BbsModeType ModeType
        {
            get { return BbsModeType.Board; }
        }

        public bool IsKakikomi
        {
            get { return false; }
        }


        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
        }

        #endregion


        #region 生成

        public ScBoard(string url)
        {
            _urlParse = new ScUrlParse(url, false);
        }

        #endregion

        #region 情報の取得
        /// <summary>
        /// <br/> 
        /// <see cref="ScBbsInfo"/>の取得。
        /// </summary>
        /// <returns>Bbs情報</returns>
        public virtual IBbsInfo GetInfo()
        {
            if (___info == null)
            {
                ___info = new ScBbsInfo(_urlParse);
                // The board title is read from the cache, so it is found only if ScRoot.GetList or
                // other code stored a title for this board URL.
                ___info.Title = ScRoot.FindTitle(_urlParse.GetBoradUrl());
            }
            return ___info;
        }

        public List<IBbsItem> GetList()
        {
            return GetNewList();
        }

        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo();
            info.CurrentNo = 0;

            var webUrl = _urlParse.GetBoradDatUrl();

            var res = BbsNet.GetBbs(webUrl, System.Text.Encoding.GetEncoding("SJIS"));
            var data = res.ContentData;

            var items = new List<IBbsItem>();

            var rows = data.Split('\n');
            for (var rowNo = 0; rowNo < rows.Length; rowNo++)
            {
                var line = rows[rowNo];
                if (line.NoneValue()) continue;
                // A line looks like 1234567890.dat<>Title (45), where group 1 is the thread
                // number, 2 the title and 3 the post count.
                var match = line.Match("^(.*?)\\.dat<>(.*) \\((.*?)\\)$");

                if (!match.Success) continue;

                // Numbering advances before the Check広告 test, so skipped threads still use up a
                // number.
                info.CurrentNo++;

                var no = info.CurrentNo;
                var thread = match.Groups[1].ToString();
                var text = match.Groups[2].ToString();
                var cnt = match.Groups[3].ToString();

                if (Check広告(thread))
                    continue;

                var item = new BbsThreadItem();
                item.Url = _urlParse.GetThreadUrl(thread);
                item.No = no;
                item.Text = text.HtmlDecode();
                // Convert.ToInt32 throws FormatException if the text in parentheses is not a
                // number.
                item.Count = Convert.ToInt32(cnt);
                item.Ikioi = Extensions.ParseIkioi(item.Count, thread);
                items.Add(item);

                Cache.SetTitle(item.Url, text);
            }
            return items;
        }



        #endregion
        #region 書き込み
        public void Kakikomi(string name, string mail, string text)
        {
            throw new BbsException();
        }

        #endregion
        public bool Check広告(string threadId)
        {
            if (!Const.AdThreadIgnore) return false;
            var id = Convert.ToDouble(threadId);
            return 9000000000 < id;
        }
    }
}
