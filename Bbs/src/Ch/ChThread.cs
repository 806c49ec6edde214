/*
 * Reads and posts to one thread. GetNewList fetches the thread's dat file from the byte offset and
 * last-modified time saved in the shared ChBbsInfo, turns each line into a BbsResItem numbered
 * after the last post seen, and moves the offset forward by the bytes received, so repeated calls
 * return only new posts. GetList clears that state first so everything is read again. GetThread
 * falls back to full downloads when the differential request fails, and Kakikomi posts a reply as
 * Shift_JIS form data, passing any confirmation page through a user callback.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Bbs.Net;

#endregion

namespace Bbs.Ch
{
    /// <summary>
    /// 【????】
    /// スレッド実装
    /// </summary>
    public class ChThread : IBbs, IDisposable
    {
        #region フィールド

        protected ChUrlParse _urlParse;

        /// <summary>
        /// Holds the fetch state (CurrentNo, LastModified, Range) between calls; created on the
        /// first GetInfo.
        /// </summary>
        private ChBbsInfo _info;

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
        public BbsType Type { get { return BbsType.Ch; } }

        /// <summary>
        /// 掲示板のモード
        /// </summary>
        public BbsModeType ModeType { get { return BbsModeType.Thread; } }

        /// <summary>
        /// 書き込み可能な場合は true
        /// </summary>
        public bool IsKakikomi { get { return _urlParse.IsEnabled; } }

        #region プライベート

        private ChBbsInfo ___info { get { return _info; } set { _info = value; } }

        #endregion

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChThread(string url)
        {
            // true selects thread parsing, so IsEnabled, and with it IsKakikomi, is true only when
            // a thread id was found.
            _urlParse = new ChUrlParse(url, true);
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
                ___info = new ChBbsInfo(_urlParse);
            }
            return ___info;
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        public List<IBbsItem> GetList()
        {
            // GetInfo always creates a ChBbsInfo, so this cast does not give null.
            var info = GetInfo() as ChBbsInfo;
            info.CurrentNo = 0;
            info.LastModified = DateTime.MinValue;
            // With number, date and offset cleared, the next GetNewList requests the dat file from
            // byte 0 and numbers posts from 1.
            info.Range = 0;

            return GetNewList();
        }

        /// <summary>
        /// スレッド一覧の取得
        /// </summary>
        public List<IBbsItem> GetNewList()
        {
            var info = GetInfo() as ChBbsInfo;

            // 取得データ
            var url = _urlParse.GetThreadDatUrl();
            var response = GetThread(url);
            var data = response.ContentData;

            // This overload page replaces the dat contents, so parsing it as posts would produce
            // bogus entries, and the saved date and offset stay as they were.
            if (data.Contains("<title>もうずっと人大杉</title>")) throw new BbsAboneException();

            // 返信中の最終更新日時を保存
            info.LastModified = response.LastModified;

            // 応答データ分　取得したところの Range を移動させる
            info.Range += response.ContentLength;

            // 返却データ
            List<IBbsItem> result = new List<IBbsItem>();

            // Example: the line name<>sage<>date ID:abc<>body<>title splits into five fields; ID
            // becomes abc and, for post 1, title becomes the thread title. Missing trailing fields
            // become empty strings instead of failing.
            foreach (var line in data.Split('\n'))
            {
                // 空行の場合
                if (line.NoneValue()) continue;

                // 書き込みを分割
                var d = line.Split(new string[] { "<>" }, StringSplitOptions.None);

                // 返却アイテムの作成
                BbsResItem item = new BbsResItem();
                // CurrentNo persists across calls, so after a first read of 10 posts a later
                // differential read numbers its first post 11.
                info.CurrentNo++;   // 前回のナンバに対し＋１
                // Every post carries the thread URL, not a link to the post itself.
                item.Url = _urlParse.GetThreadUrl();
                item.No = info.CurrentNo;
                item.Name = 0 < d.Length ? d[0] : "";
                item.Mail = 1 < d.Length ? d[1] : "";
                item.Date = 2 < d.Length ? d[2] : "";
                // Only the body goes through ParseTextCh; name, mail and date are kept as raw
                // strings.
                item.Text = 3 < d.Length ? d[3].ParseTextCh() : "";
                item.ID = 2 < d.Length ? d[2].Match(@"ID:(\S+)").Groups[1].Value : "";
                result.Add(item);

                // タイトル
                if (item.No == 1)
                {
                    // The fifth field is read only for the first post, which carries the thread
                    // title; a line with fewer than five fields gives an empty title.
                    info.Title = 4 < d.Length ? d[4].HtmlDecode() : "";
                    // Cached under info.Url, the URL the thread was opened with, so a later
                    // ChBbsInfo built from the same URL starts with this title.
                    Cache.SetTitle(info.Url, info.Title);
                }
            }

            return result;
        }

        /// <summary>
        /// スレッドログ取得
        /// </summary>
        private BbsResponse GetThread(string url)
        {
            var info = GetInfo() as ChBbsInfo;

            // The request carries the saved last-modified time and byte offset; a ContentLength of
            // -1 is what this method treats as an unusable result.
            var response = BbsNet.GetChThread(url, Encoding.GetEncoding("SJIS"), info.LastModified, info.Range);

            // 正常取得の場合
            if (response.ContentLength != -1) return response;

            // 初回取得を数回試行してみる
            for (int n = 0; n < 3; n++)
            {
                // Up to three full downloads are tried; a BbsException from one attempt only moves
                // on to the next, while any other exception leaves the method.
                try
                {
                    // 再取得
                    info.LastModified = DateTime.MinValue;
                    info.Range = 0;
                    var response2 = BbsNet.GetChThread(url, Encoding.GetEncoding("SJIS"), info.LastModified, info.Range);

                    // 正常取得の場合
                    if (response2.ContentLength != -1)
                    {
                        // Counts the posts already in the thread: text ending in a newline splits
                        // into one more piece than it has lines, so 10 posts give 11 pieces and
                        // CurrentNo 10, and the next post read is numbered 11.
                        info.CurrentNo = response2.ContentData.Split('\n').Count() - 1;
                        info.LastModified = DateTime.MinValue;
                        info.Range = 0;

                        // Blank data yields no posts from this call, so already shown posts are
                        // not added again; GetNewList then adds the whole length to the offset, so
                        // the next refresh reads only new posts.
                        response2.ContentData = "";

                        return response2;
                    }
                }
                catch (BbsException)
                {
                }
            }
            // Reached only after three failed full downloads.
            throw new BbsException();
        }

        /// <summary>
        /// 書き込み
        /// </summary>
        public void Kakikomi(string name, string mail, string text)
        {
            // Every free-text field is turned into Shift_JIS bytes and then URL-encoded, the same
            // encoding used to read the thread.
            var enc = Encoding.GetEncoding("sjis");

            var url = _urlParse.GetKakikoUrl();
            var refer = _urlParse.GetThreadUrl();
            var board = _urlParse.Board;
            var thread = _urlParse.Thread;
            var domain = _urlParse.Domain;

            // 書きこみパラメータ
            var postTable = new Dictionary<string, string>();
            postTable["submit"] = HttpUtility.UrlEncode(enc.GetBytes("書き込む"));
            postTable["FROM"] = HttpUtility.UrlEncode(enc.GetBytes(name));
            postTable["mail"] = HttpUtility.UrlEncode(enc.GetBytes(mail));
            postTable["MESSAGE"] = HttpUtility.UrlEncode(enc.GetBytes(text));
            // bbs and key name the board and thread taken from the parsed URL and are sent without
            // encoding.
            postTable["bbs"] = board;
            postTable["key"] = thread;
            postTable["time"] = "1";
            postTable["yuki"] = "akari";

            // Cookie
            CookieCollection cookies = new CookieCollection();
            // Cookies are scoped to the thread's domain; NAME and MAIL are sent empty.
            cookies.Add(new Cookie("NAME", "", "/", domain));
            cookies.Add(new Cookie("MAIL", "", "/", domain));
            cookies.Add(new Cookie("suka", "pontan", "/", domain));

            // 書き込みを投げてみる
            string html = BbsNet.Post(url, refer, postTable, cookies, enc);

            // テーブルから送信情報の抽出
            if (html.Contains("<title>■ 書き込み確認 ■</title>"))
            {
                // The text between these markers is what the user is shown; if the page does not
                // match, posting stops with a BbsException before anything is sent again.
                var matchConfirm = html.Match(@"<br><br><b> </b><br>(.*)<br><br></b>");
                if (!matchConfirm.Success) throw new BbsException("書き込み認証解析失敗！");
                var confirm = matchConfirm.Groups[1].Value;

                confirm = confirm.HtmlDecode();
                confirm = confirm.Replace("<br />", "\r\n");
                confirm = confirm.Replace("<br>", "\r\n");
                // The callback decides whether to go on; a false result returns normally without a
                // second post and without raising an error.
                var rc = Event.OnBbsKakikoConfirm(confirm);
                if (!rc) return;

                // 書き込みパラメータの作成
                postTable = HtmlParser(html, postTable, enc);

                // 再度書き込みを投げてみよう
                html = BbsNet.Post(url, refer, postTable, cookies, enc);

                // それでも書き込み確認画面 orz
                if (html.Contains("<title>■ 書き込み確認 ■</title>"))
                {
                    // A second confirmation page ends the attempt with an exception instead of
                    // posting again.
                    throw new BbsException("書き込み確認に失敗しました");
                }
            }

            // 書き込み完了
            if (html.Contains("<title>書きこみました。</title>")
                || html.Contains("<title>p2 - 書きこみました。</title>"))
            {
                // Either of these page titles counts as a completed post.
                return;
            }

            // エラー判別
            if (!html.Contains("<title>ＥＲＲＯＲ！</title>"))
            {
                // A page that is neither a confirmation, a success nor an error page is reported
                // with its full HTML appended.
                throw new BbsKakikoException("不明なエラーです2\r\n\r\n" + html);
            }

            // タイトル : エラー。
            var matchTitle = html.Match(@"ＥＲＲＯＲ(?: - |：)(.*?)(?:<br>|</b>)");
            if (!matchTitle.Success)
            {
                throw new BbsKakikoException("不明なエラーです\r\n\r\n" + html);
            }
            // The error text is the part after "ＥＲＲＯＲ - " or "ＥＲＲＯＲ：" up to the first <br> or
            // </b>.
            var errText = matchTitle.Groups[1].Value;

            // スレッドたてすぎ
            var erSec = errText.Match(@"593 ([0-9]+) sec.*たたないと.*");
            if (!erSec.Success)
            {
                erSec = errText.Match(@"しばらくたってから投稿してください。\(([0-9]+) sec\)");
            }
            if (erSec.Success)
            {
                // Two wordings carry a wait time; for example an error text "593 60 sec ... たたないと
                // ..." yields 60, which is passed on in the exception so the caller knows how many
                // seconds to wait.
                var sec = int.Parse(erSec.Groups[1].Value);
                throw new BbsKakikoException(errText, sec);
            }

            // 連続投稿禁止
            throw new BbsKakikoException(errText);
        }

        /// <summary>
        /// HTMLパーサ
        /// </summary>
        private Dictionary<string, string> HtmlParser(string html, Dictionary<string, string> postTable, Encoding enc)
        {
            // テーブルから送信情報の抽出
            var doc = new VelmeMex.HtmlDocument();
            // Loads the confirmation page so its input elements can be copied into the next post.
            doc.LoadHtml(html);;
            var inputs = doc.GetNodesByTagName("input");
            // Each input element overwrites any entry with the same name, so values from the page
            // take precedence over the first post's parameters, while entries the page lacks are
            // kept.
            foreach (VelmeMex.HtmlNode node in inputs)
            {
                string name = node["name"];
                string value = node["value"];

                if (value.HasValue())
                {
                    // Non-empty values are Shift_JIS URL-encoded like the other fields; empty or
                    // missing values are stored as they came.
                    postTable[name] = HttpUtility.UrlEncode(enc.GetBytes(value));
                }
                else
                {
                    postTable[name] = value;
                }
            }

            // The dictionary passed in is modified in place and returned.
            return postTable;
        }

        #endregion
    }
}
