/*
 * Splits an open2ch.net URL into Domain, Board and Thread with the regular expressions below, then
 * builds page, dat, list and posting URLs back from those parts. The constructor picks the thread
 * or the board patterns and stores in IsEnabled whether that parse found the needed part. The
 * pattern lists are virtual, so a subclass can supply other hosts while reusing the parsing and
 * URL building.
 */
using System;
using System.Linq;

namespace Bbs.OpenCh
{
    /// <summary>
    /// http://(.*?\.open2ch\.net)/test/read\.cgi/(\w+)/(\w+)/
    /// http://(.*?\.open2ch\.net)/(\w+)/dat/(\w+)\.dat
    /// http://(.*?\.open2ch\.net)/test/read\.cgi/(\w+)/ 
    /// http://(.*?\.open2ch\.net)/(\w+)/subject\.txt 
    /// http://(.*?\.open2ch\.net)/(\w+)/ 
    /// </summary>
    public class OpenChUrlParse : IBbsUrlParse
    {
        /// <summary>
        /// 2ch形式のBBSかどうか
        /// </summary>
        public bool IsEnabled { get; protected set; }

        /// <summary>
        /// Url
        /// </summary>
        public string Url { get; protected set; }

        /// <summary>
        /// Domain
        /// </summary>
        public string Domain { get; protected set; }

        /// <summary>
        /// Board
        /// </summary>
        public string Board { get; protected set; }

        /// <summary>
        /// Thread
        /// </summary>
        public string Thread { get; protected set; }

        /// <summary>
        /// Thread用Match文字列取得
        /// </summary>
        protected virtual string[] ThreadMathes
        {
            // Group 1 is the host, 2 the board and 3 the thread number, in both the read.cgi form
            // and the dat form.
            get
            {
                return new[]
                {
                    "http://(.*?\\.open2ch\\.net)/test/read\\.cgi/(\\w+)/(\\w+)/",
                    "http://(.*?\\.open2ch\\.net)/(\\w+)/dat/(\\w+)\\.dat",
                };
            }
        }
        /// <summary>
        /// BBS用Match文字列取得
        /// </summary>
        protected virtual string[] BoardMathes
        {
            // These have no thread group; the last, most general pattern also matches read.cgi
            // URLs, which ParseBoardUrl rejects by their board name.
            get
            {
                return new[]
                {
                    "http://(.*?\\.open2ch\\.net)/test/read\\.cgi/(\\w+)/",
                    "http://(.*?\\.open2ch\\.net)/(\\w+)/subject\\.txt",
                    "http://(.*?\\.open2ch\\.net)/(\\w+)/",
                };
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary><param name="url">解析対象の対象のUrl</param><param name="threadFlg">trueでスレッドとして</param>
        /// <see cref="IsEnabled"/><seealso cref="Url"/>
        /// <seealso cref="Domain"/><seealso cref="Board"/><seealso cref="Thread"/>
        public OpenChUrlParse(string url, bool threadFlg)
        {
            // Url keeps the input as given, even when the parse fails.
            Url = url;

            if (threadFlg)
                IsEnabled = ParseThreadUrl(url);
            else
                IsEnabled = ParseBoardUrl(url);

        }

        /// <summary>
        /// Threadとして解析するメソッド
        /// </summary>
        /// <param name="url">解析する対象のUrl</param>
        /// <returns></returns>
        private bool ParseThreadUrl(string url)
        {
            url += "/";

            var match = url.Match(ThreadMathes);

            // A null result means no pattern matched; the Groups.Count checks keep patterns with
            // fewer groups from indexing past their last group.
            if (match != null)
            {
                Domain = (1 < match.Groups.Count) ? match.Groups[1].Value : null;
                Board = (2 < match.Groups.Count) ? match.Groups[2].Value : null;
                Thread = (3 < match.Groups.Count) ? match.Groups[3].Value : null;

                // Success requires a non-empty thread number.
                if (Thread.HasValue()) return true;
            }
            return false;
        }

        /// <summary>
        /// BBSとして解析するメソッド
        /// </summary>
        /// <param name="url">解析する対象のUrl</param>
        /// <returns></returns>
        private bool ParseBoardUrl(string url)
        {
            url += "/";

            var match = url.Match(BoardMathes);

            if (match != null)
            {
                Domain = (1 < match.Groups.Count) ? match.Groups[1].Value : null;
                Board = (2 < match.Groups.Count) ? match.Groups[2].Value : null;

                // Thread is cleared so a board parse never carries a thread part.
                Thread = null;

                if (Board == "test") return false;

                if (Board.HasValue()) return true;
            }
            return false;
        }

        /// <summary>
        /// Urlを取得する。
        /// </summary>
        /// <returns>スレッドのURL</returns>
        public string GetThreadUrl()
        {
            return GetThreadUrl(Thread);
        }
        /// <summary>
        /// Threadを任意で取得する
        /// </summary>
        /// <param name="thread">Thread</param>
        /// <returns>スレッドのURL</returns>
        public string GetThreadUrl(string thread)
        {
            return string.Format("http://{0}/test/read.cgi/{1}/{2}/", Domain, Board, thread);
        }
        /// <summary>
        /// Urlを取得する。
        /// </summary>
        /// <returns>datのURL</returns>
        public string GetThreadDatUrl()
        {
            return string.Format("http://{0}/{1}/dat/{2}.dat", Domain, Board, Thread);
        }

        /// <summary>
        /// スレッド一覧URL
        /// </summary>
        /// <returns></returns>
        public string GetBoradUrl()
        {
            return string.Format("http://{0}/{1}/", Domain, Board);
        }
        /// <summary>
        /// スレッド一覧データURL
        /// </summary>
        /// <returns></returns>
        public string GetBoradDatUrl()
        {
            return string.Format("http://{0}/{1}/subject.txt", Domain, Board);
        }
        /// <summary>
        /// 書きこみURL
        /// </summary>
        /// <returns></returns>
        public string GetKakikoUrl()
        {
            // Only Domain is used because posting goes to one script per host, while board and
            // thread travel in the form fields.
            return string.Format("http://{0}/test/bbs.cgi?guid=ON", Domain);
        }
    }
}
