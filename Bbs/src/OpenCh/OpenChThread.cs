/*
 * Reads and posts to one open2ch.net thread. The URL is parsed once in the constructor. One lazily
 * created OpenChBbsInfo holds the reading position (post count, last-modified time, byte offset),
 * which GetList, GetNewList and GetThread share, so each GetNewList call asks only for bytes after
 * the previous fetch and numbers posts on from the last one. GetList clears that position first so
 * the whole thread is read. Kakikomi sends a Shift_JIS form, answers at most one confirmation page
 * through the confirm event, and turns the reply page into a return or a BbsKakikoException.
 */
using System;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using CoreTweet;
using Bbs.Net;

namespace Bbs.OpenCh
{
    /// <summary>
    /// open2ch.net
    /// </summary>
    public class OpenChThread : IBbs, IDisposable
    {
        /// <summary>
        /// Parsed thread URL; every URL used here (thread page, dat file, posting target) is built
        /// from its Domain, Board and Thread.
        /// </summary>
        protected OpenChUrlParse _urlParse;

        private OpenChBbsInfo _info;

        #region IBBs メンバ

        public string Url
        {
            get { return _urlParse.GetThreadUrl(); }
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
            get { return BbsModeType.Thread; }
        }
        /// <summary>
        /// Posting is offered exactly when the URL parsed as a thread, the same condition as
        /// IsEnabled.
        /// </summary>
        public bool IsKakikomi
        {
            get { return _urlParse.IsEnabled; }
        }
        private OpenChBbsInfo ___info
        {
            get { return _info; }
            set { this._info = value; }
        }

        #endregion

        #region 生成

        public OpenChThread(string url)
        {
            this._urlParse = new OpenChUrlParse(url, true);
        }

        #endregion

        #region IDisposable メンバ

        public void Dispose()
        {
        }

        #endregion

        #region 情報の取得
        /// <summary>
        /// <br/> 
        /// <see cref="OpenChBbsInfo"/>の取得。
        /// </summary>
        /// <returns>Bbs情報</returns>
        public IBbsInfo GetInfo()
        {
            // Created on first use and then reused, so the reading position persists across calls
            // on this instance.
            if (___info == null)
            {
                ___info = new OpenChBbsInfo(_urlParse);
            }
            return ___info;
        }

        public List<IBbsItem> GetList()
        {
            var info = GetInfo() as OpenChBbsInfo;
            // Zeroing the offset and time makes the next fetch return the whole dat from the first
            // byte, and numbering restarts at 1.
            info.CurrentNo = 0;
            info.LastModified = DateTime.MinValue;
            info.Range = 0;
            return GetNewList();
        }

        /// <summary>
        /// <br/> 
        /// open2ch.netのスレッドについて、前回取得以降の新しいレスの一覧を返す。
        /// </summary>
        /// <returns>新しいレスの一覧</returns>
        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo() as OpenChBbsInfo;

            var webUrl = _urlParse.GetThreadDatUrl();

            var res = GetThread(webUrl);
            var data = res.ContentData;
            // This page title is treated as the thread having been removed; the saved state stays.
            if (data.Contains("<title>もうずっと人大杉</title>"))
                throw new BbsAboneException();
            // Range grows by the bytes received, so the next call resumes after them; e.g. Range
            // 5000 plus 300 new bytes gives 5300.
            info.LastModified = res.LastModified;
            info.Range += res.ContentLength;

            var items = new List<IBbsItem>();

            // Each non-blank line of the dat is one post whose fields are separated by "<>": name,
            // mail, date, body and, on the first post, the thread title.
            var rows = data.Split('\n');
            for (var rowNo = 0; rowNo < rows.Length; rowNo++)
            {
                var line = rows[rowNo];
                if (line.NoneValue()) continue;

                var colum = line.Split(new[] { "<>" }, StringSplitOptions.None);

                var item = new BbsResItem();
                       // CurrentNo carries over from earlier calls, so if 10 posts were read
                       // before, the two lines of the next fetch become posts 11 and 12.
                       info.CurrentNo++;
                item.Url = _urlParse.GetThreadUrl();
                item.No = info.CurrentNo;
                item.Name = 0 < colum.Length ? colum[0] : "";
                item.Mail = 1 < colum.Length ? colum[1] : "";
                item.Date = 2 < colum.Length ? colum[2] : "";
                item.Text = 3 < colum.Length ? colum[3].ParseTextCh() : "";
                // ID is the poster ID after "ID:" in the date field.
                item.ID = 2 < colum.Length ? colum[2].Match(@"ID:(\S+)").Groups[1].Value : "";
                items.Add(item);

                // The title is read only from post 1, which a later partial fetch does not
                // contain, so it is set only during a read from the start.
                if (item.No == 1)
                {
                    info.Title = 4 < colum.Length ? colum[4].HtmlDecode() : "";
                    Cache.SetTitle(info.Url, info.Title);
                }
            }
            return items;
        }

        private BbsResponse GetThread(string url)
        {
            var info = GetInfo() as OpenChBbsInfo;

            var res = BbsNet.GetChThread(url, Encoding.GetEncoding("sjis"),
                info.LastModified, info.Range);

            // A ContentLength of -1 is treated as a failed partial fetch, and the code below
            // resynchronizes by reading the whole dat again.
            if (res.ContentLength != -1) return res;

            // Up to three full reads are tried. A BbsException from any attempt is swallowed and
            // the next attempt runs, and after three failures a BbsException is thrown; an
            // exception from the partial request above is not caught here.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    info.LastModified = DateTime.MinValue;
                    info.Range = 0;
                    res = BbsNet.GetChThread(url, Encoding.GetEncoding("sjis"), info.LastModified, info.Range);
                    if (res.ContentLength != -1)
                    {
                        // Counts the lines minus one for the empty part after the final newline;
                        // e.g. two posts "a\nb\n" split into 3 parts, so CurrentNo becomes 2.
                        info.CurrentNo = res.ContentData.Split('\n').Count() - 1;
                        info.LastModified = DateTime.MinValue;
                        info.Range = 0;

                        // The content is emptied, so GetNewList returns no items for this resync.
                        // It still adds ContentLength to Range and copies LastModified, so the
                        // next call resumes after the full content, with numbering continuing from
                        // CurrentNo.
                        res.ContentData = "";
                        return res;
                    }
                }
                catch (BbsException)
                { }
            }
            throw new BbsException();
        }

        #endregion

        #region 書き込み


        /// <summary>
        /// <br/> 
        /// open2ch.netのスレッドに書きこみを行なう。
        /// </summary>
        /// <param name="name">書きこみ者</param>
        /// <param name="mail">メールアドレス</param>
        /// <param name="text">本文</param>
        public void Kakikomi(string name, string mail, string text)
        {
            // Shift_JIS is used to URL-encode the text fields and is also passed to BbsNet.Post.
            var enc = Encoding.GetEncoding("sjis");

            var url = _urlParse.GetKakikoUrl();
            var referrer = _urlParse.GetThreadUrl();

            var board = _urlParse.Board;
            var thread = _urlParse.Thread;
            var domain = _urlParse.Domain;

            var postTable = new Dictionary<string, string>();
            // Text fields are URL-encoded here from their Shift_JIS bytes, while bbs, key and the
            // fixed fields below are sent as given.
            postTable["submit"] = HttpUtility.UrlEncode(enc.GetBytes("書き込む"));
            postTable["FROM"] = HttpUtility.UrlEncode(enc.GetBytes(name));
            postTable["mail"] = HttpUtility.UrlEncode(enc.GetBytes(mail));
            postTable["MESSAGE"] = HttpUtility.UrlEncode(enc.GetBytes(text));

            postTable["bbs"] = board;
            postTable["key"] = thread;
            postTable["time"] = "1";

            postTable["yuki"] = "akari";

            // NAME and MAIL cookies are sent empty and a third cookie carries a fixed value; all
            // are scoped to the thread's domain and root path.
            var cookies = new CookieCollection();
            cookies.Add(new Cookie("NAME", "", "/", domain));
            cookies.Add(new Cookie("MAIL", "", "/", domain));
            cookies.Add(new Cookie("suka", "pontan", "/", domain));

            var response = BbsNet.Post(url, referrer, postTable, cookies, enc);

            // A confirmation page means the post was not accepted yet: its message is shown to the
            // user, and on agreement the form is sent again with the page's input fields merged
            // in.
            if (response.Contains("<title>■ 書き込み確認 ■</title>"))
            {
                var match = response.Match("<br><br><b> </b><br>(.*)<br><br></b>");
                if (!match.Success) throw new BbsException("書き込み認証解析失敗！");
                var confirm = match.Groups[1].Value;
                confirm = confirm.HtmlDecode();
                confirm = confirm.Replace("<br />", "\r\n");
                confirm = confirm.Replace("<br>", "\r\n");

                var flag = Event.OnBbsKakikoConfirm(confirm);
                // A false answer from the confirm handler abandons the post without an exception.
                if (flag == false) return;

                postTable = HtmlParser(response, postTable, enc);

                response = BbsNet.Post(url, referrer, postTable, cookies, enc);

                
                // A second confirmation page is not answered again but reported as a failure.
                if (response.Contains("<title>■ 書き込み確認 ■</title>"))
                    throw new BbsException("書き込み確認に失敗しました");
            }

            if (response.Contains("<title>書きこみました。</title>") ||
                response.Contains("<title>p2 - 書きこみました。</title>"))
            {
                return;
            }

            // Any page that is neither a success page nor the error page is reported with its full
            // HTML.
            if (!response.Contains("<title>ＥＲＲＯＲ！</title>"))
                throw new BbsKakikoException("不明なエラーです2\r\n\r\n" + response);

            var errmatch = response.Match("ＥＲＲＯＲ(?: - |：)(.*?)(?:<br>|</b>)");
            if (!errmatch.Success)
                throw new BbsKakikoException("不明なエラーです\r\n\r\n" + response);

            var msg = errmatch.Groups[1].Value;

            // Wait-time errors carry the seconds to wait; e.g. "593 60 sec ... たたないと..." gives sec
            // 60 through the first pattern, and the second pattern covers the "(60 sec)" form.
            var errmatch2 = msg.Match("593 ([0-9]+) sec.*たたないと.*");

            if (!errmatch2.Success)
                errmatch2 = msg.Match(@"しばらくたってから投稿してください。\(([0-9]+) sec\)");
            if (!errmatch2.Success)
            {
                throw new BbsKakikoException(msg);
            }

            var sec = int.Parse(errmatch2.Groups[1].Value);

            throw new BbsKakikoException(msg, sec);
        }

        /// <summary>
        /// <br/> 
        /// Postで隠し要素を読込む。
        /// </summary>
        /// <param name="html">html</param>
        /// <param name="postTable">Post情報</param>
        /// <returns>Post情報</returns>
        Dictionary<string, string> HtmlParser(string html, Dictionary<string, string> postTable, Encoding enc)
        {
            // Every input element of the page writes its name and value into the same table,
            // overwriting any field already there. Non-empty values are URL-encoded from Shift_JIS
            // bytes and others are stored unencoded. The passed dictionary is changed in place and
            // also returned.
            var htmlDoc = new VelmeMex.HtmlDocument();
            htmlDoc.LoadHtml(html);
            var nodes = htmlDoc.GetNodesByTagName("input");
            foreach (VelmeMex.HtmlNode node in nodes)
            {
                string name = node["name"];
                string value = node["value"];
                if (value.HasValue())
                {
                    postTable[name] = HttpUtility.UrlEncode(enc.GetBytes(value));
                }
                else
                {
                    postTable[name] = value;
                }
            }
            return postTable;
        }

        #endregion
    }
}
