/*
 * Splits a board or thread URL into domain, board and thread id by trying a list of regular
 * expressions, and rebuilds the read, dat, subject and post URLs from those parts. The constructor
 * decides once which list is used and stores the outcome in IsEnabled. The URL builders do not
 * check it, so after a failed parse they format whatever parts were set, with null parts becoming
 * empty text.
 */
#region Imports

using System.Text.RegularExpressions;

#endregion

namespace Bbs.Ch
{
    /// <summary>
    /// 【????】
    /// 2ちゃんのURLの解析
    /// </summary>
    public class ChUrlParse : IBbsUrlParse
    {
        #region プロパティ

        /// <summary>
        /// すべて空文字以外ならtrue
        /// </summary>
        public bool IsEnabled { get; protected set; }

        /// <summary>
        /// スレッドのURL
        /// </summary>
        public string Url { get; protected set; }

        /// <summary>
        /// ドメイン
        /// </summary>
        public string Domain { get; protected set; }

        /// <summary>
        /// 板情報
        /// </summary>
        public string Board { get; protected set; }

        /// <summary>
        /// スレッド名
        /// </summary>
        public string Thread { get; protected set; }

        /// <summary>
        /// スレッドURL解析用正規表現
        /// </summary>
        protected virtual string[] ThreadMathes
        {
            // Virtual so a subclass can supply other patterns; each pattern gives domain, board
            // and thread as groups 1 to 3. A new array is built on every read.
            get
            {
                return new[]
                {
                    @"http://(.*?\.2ch\.net)/test/read\.cgi/(\w+)/(\w+)/",
                    @"http://(.*?\.2ch\.net)/(\w+)/dat/(\w+)\.dat",
                };
            }
        }

        /// <summary>
        /// 板URL解析用正規表現
        /// </summary>
        protected virtual string[] BoardMathes
        {
            get
            {
                // The last pattern also matches a read.cgi path, taking "test" as the board;
                // ParseBoardUrl rejects that result.
                return new[]
                {
                    @"http://(.*?\.2ch\.net)/test/read\.cgi/(\w+)/",
                    @"http://(.*?\.2ch\.net)/(\w+)/subject\.txt",
                    @"http://(.*?\.2ch\.net)/(\w+)/",
                };
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ChUrlParse(string url, bool threadFlg)
        {
            // The URL is kept exactly as given; the parts come only from the matching pattern.
            Url = url;
            if (threadFlg)
            {
                IsEnabled = ParseThreadUrl(url);
            }
            else
            {
                IsEnabled = ParseBoardUrl(url);
            }
        }

        #endregion

        #region URL解析

        /// <summary>
        /// スレッドURLの解析
        /// </summary>
        private bool ParseThreadUrl(string url)
        {
            // Appending a slash lets a read.cgi URL without its trailing slash match the first
            // pattern, so a path ending in /read.cgi/b/123 still gives Thread 123; a doubled slash
            // does no harm because the patterns are not anchored at the end.
            url += "/";

            // 板情報
            var m = url.Match(ThreadMathes);
            if (m != null)
            {
                // Group counts are checked so a pattern with fewer groups leaves the later parts
                // null instead of failing.
                Domain = 1 < m.Groups.Count ? m.Groups[1].Value : null;
                Board = 2 < m.Groups.Count ? m.Groups[2].Value : null;
                Thread = 3 < m.Groups.Count ? m.Groups[3].Value : null;
                // Success needs a non-empty thread id; on failure the parts found so far stay set.
                if (Thread.HasValue()) return true;
            }
            return false;
        }

        /// <summary>
        /// 板URLの解析
        /// </summary>
        private bool ParseBoardUrl(string url)
        {
            url += "/";

            // 板情報
            var m = url.Match(BoardMathes);
            if (m != null)
            {
                Domain = 1 < m.Groups.Count ? m.Groups[1].Value : null;
                Board = 2 < m.Groups.Count ? m.Groups[2].Value : null;
                Thread = null;
                // "test" comes from the read.cgi path itself, not from a board name, so such a
                // match is refused.
                if (Board == "test") return false;
                if (Board.HasValue()) return true;
            }
            return false;
        }

        /// <summary>
        /// スレッド用URLの作成
        /// </summary>
        public string GetThreadUrl()
        {
            return GetThreadUrl(Thread);
        }

        /// <summary>
        /// スレッド用URLの作成
        /// </summary>
        public string GetThreadUrl(string thread)
        {
            // Takes the thread id as a parameter so a board listing can build URLs for threads
            // other than the parsed one.
            return string.Format("http://{0}/test/read.cgi/{1}/{2}/", Domain, Board, thread);
        }

        /// <summary>
        /// スレッド用URLの作成
        /// </summary>
        public string GetThreadDatUrl()
        {
            // Same parts as the read URL, but pointing at the raw dat file that ChThread reads in
            // byte ranges.
            return string.Format("http://{0}/{1}/dat/{2}.dat", Domain, Board, Thread);
        }

        /// <summary>
        /// 板用URLの作成
        /// </summary>
        public string GetBoradUrl()
        {
            return string.Format("http://{0}/{1}/", Domain, Board);
        }

        /// <summary>
        /// 板用URLObjの作成
        /// </summary>
        public string GetBoradDatUrl()
        {
            // The subject listing that ChBoard.GetNewList parses.
            return string.Format("http://{0}/{1}/subject.txt", Domain, Board);
        }

        /// <summary>
        /// 書きこみ用URLの作成
        /// </summary>
        public string GetKakikoUrl()
        {
            // Posting goes to one endpoint per domain; board and thread travel in the form data.
            return string.Format("http://{0}/test/bbs.cgi?guid=ON", Domain);
        }

        #endregion
    }
}
