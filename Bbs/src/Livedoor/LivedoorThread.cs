/*
 * Reads and posts to one したらば thread. The constructor parses the URL once into directory, board
 * and thread key, and every URL used afterwards is rebuilt from those parts. One info object, made
 * on first use, carries the number of the last response read. GetNewList asks the rawmode endpoint
 * only for responses after that number and moves it forward as lines arrive, while GetList resets
 * it so reading starts again from the first response. Posting sends an EUC-JP form to write.cgi,
 * and any reply without the success phrase counts as an error.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using Bbs.Net;

#endregion

namespace Bbs.Livedoor
{
    /// <summary>
    /// したらばのスレッド実装
    /// </summary>
    public class LivedoorThread : IBbs, IDisposable
    {
        #region フィールド

        private LivedoorUrlParse _urlParse;

        /// <summary>
        /// GetInfo creates this on first use and it is kept for the life of the object, so
        /// CurrentNo and Title carry over between calls.
        /// </summary>
        private LivedoorBbsInfo ___info;

        #endregion

        #region プロパティ

        /// <summary>
        /// URL
        /// </summary>
        public string Url { get { return _urlParse.GetThreadUrl(); } }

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
        public BbsModeType ModeType { get { return BbsModeType.Thread; } }

        /// <summary>
        /// 書き込み可能な場合は true
        /// </summary>
        public bool IsKakikomi { get { return _urlParse.IsEnabled; } }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LivedoorThread(string url)
        {
            // Passing true selects the read.cgi thread pattern; if the URL does not match it,
            // IsEnabled and IsKakikomi stay false.
            _urlParse = new LivedoorUrlParse(url, true);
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
        /// レスの一括取得
        /// </summary>
        public List<IBbsItem> GetList()
        {
            // Resetting to 0 makes GetNewList request from response 1, which is the whole thread.
            GetInfo().CurrentNo = 0;
            return GetNewList();
        }

        /// <summary>
        /// 前回取得以降のレスの取得
        /// </summary>
        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo() as LivedoorBbsInfo;

            // 次の番号以降を取得
            var url = _urlParse.GetThreadDatUrl(info.CurrentNo + 1);
            // For example, CurrentNo 10 requests rawmode .../11-. The whole reply is decoded as
            // EUC-JP, with no range or modification checks.
            var data = BbsNet.GetBbs(url, Encoding.GetEncoding("EUC-JP")).ContentData;

            // 返却データ
            List<IBbsItem> result = new List<IBbsItem>();
            foreach (var line in data.Split('\n'))
            {
                // 空行の場合
                if (line.NoneValue()) continue;

                // no<>name<>mail<>date<>text<>title<>id
                var cols = line.Split(new[] { "<>" }, StringSplitOptions.None);
                // Lines with fewer than seven <> fields are dropped silently; a non-numeric first
                // field makes Convert.ToInt32 throw a FormatException.
                if (cols.Length < 7) continue;

                var item = new BbsResItem();
                item.Url = _urlParse.GetThreadUrl();
                item.No = Convert.ToInt32(cols[0]);
                item.Name = cols[1];
                item.Mail = cols[2];
                item.Date = cols[3];
                item.Text = cols[4].ParseTextLivedoor();
                item.ID = cols[6];
                result.Add(item);
                // This is updated on every line, so after the loop CurrentNo is the number of the
                // last parsed line and the next call resumes after it; if no line parses, it keeps
                // its old value.
                info.CurrentNo = item.No;

                // タイトルは取得した先頭の行にのみある
                if (cols[5].HasValue())
                {
                    info.Title = cols[5].HtmlDecode();
                    Cache.SetTitle(info.Url, info.Title);
                }
            }
            return result;
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public void Kakikomi(string name, string mail, string text)
        {
            var enc = Encoding.GetEncoding("EUC-JP");

            var postTable = new Dictionary<string, string>();
            postTable["DIR"] = _urlParse.Dir;
            postTable["BBS"] = _urlParse.Board;
            postTable["KEY"] = _urlParse.Thread;
            // Unix seconds in UTC; for example, 1970-01-01 00:01:40 UTC gives "100".
            postTable["TIME"] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
            // Values are URL-encoded here from their EUC-JP bytes because BbsNet.Post joins keys
            // and values as they are into an ASCII body.
            postTable["NAME"] = HttpUtility.UrlEncode(enc.GetBytes(name));
            postTable["MAIL"] = HttpUtility.UrlEncode(enc.GetBytes(mail));
            postTable["MESSAGE"] = HttpUtility.UrlEncode(enc.GetBytes(text));
            postTable["submit"] = HttpUtility.UrlEncode(enc.GetBytes("書き込む"));

            // The thread page goes as the Referer. The empty cookie collection adds nothing, so
            // only the cookies BbsNet.Post has saved for the host are sent.
            var response = BbsNet.Post(_urlParse.GetKakikoUrl(), _urlParse.GetThreadUrl(), postTable, new CookieCollection(), enc);

            // 書きこみ結果の判定。エラーはサーバの文言をそのまま返す
            if (!response.Contains("書きこみました"))
            {
                throw new BbsKakikoException(response.ReplaceReg("<[^>]*>", "").Trim());
            }
        }

        #endregion
    }
}
