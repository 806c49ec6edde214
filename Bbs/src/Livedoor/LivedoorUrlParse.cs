/*
 * Splits a したらば URL into directory, board number and thread key, then rebuilds every endpoint URL
 * of that board or thread from those parts. The constructor picks the thread (read.cgi) or
 * board-top pattern and sets IsEnabled only when it matches. The Get…Url methods just format the
 * stored parts, so they give usable URLs only after a successful parse.
 */
namespace Bbs.Livedoor
{
    /// <summary>
    /// したらばのURLの解析
    /// </summary>
    public class LivedoorUrlParse : IBbsUrlParse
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
        /// カテゴリ
        /// </summary>
        public string Dir { get; protected set; }

        /// <summary>
        /// 板番号
        /// </summary>
        public string Board { get; protected set; }

        /// <summary>
        /// スレッド番号
        /// </summary>
        public string Thread { get; protected set; }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LivedoorUrlParse(string url, bool threadFlg)
        {
            Url = url;
            url += "/";
            var m = url.Match(threadFlg
                ? new[]
                {
                    @"http://jbbs\.livedoor\.jp/bbs/read\.cgi/(\w+)/(\d+)/(\d+)/",
                }
                : new[]
                {
                    @"http://jbbs\.livedoor\.jp/(\w+)/(\d+)/",
                });
            // A null result leaves Dir, Board and Thread null and IsEnabled false.
            if (m != null)
            {
                Dir = m.Groups[1].Value;
                Board = m.Groups[2].Value;
                // A board URL has no thread key, so the methods that use Thread format it as an
                // empty segment, for example .../read.cgi/game/1234//.
                Thread = threadFlg ? m.Groups[3].Value : null;
                IsEnabled = true;
            }
        }

        #endregion

        #region URL作成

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
            return string.Format("http://jbbs.livedoor.jp/bbs/read.cgi/{0}/{1}/{2}/", Dir, Board, thread);
        }

        /// <summary>
        /// no 以降のレスを取得するURLの作成
        /// </summary>
        public string GetThreadDatUrl(int no)
        {
            // The trailing hyphen asks for response no and everything after it; for example, no 11
            // gives .../rawmode.cgi/game/1234/5678/11-.
            return string.Format("http://jbbs.livedoor.jp/bbs/rawmode.cgi/{0}/{1}/{2}/{3}-", Dir, Board, Thread, no);
        }

        /// <summary>
        /// 板用URLの作成
        /// </summary>
        public string GetBoradUrl()
        {
            return string.Format("http://jbbs.livedoor.jp/{0}/{1}/", Dir, Board);
        }

        /// <summary>
        /// スレッド一覧用URLの作成
        /// </summary>
        public string GetBoradDatUrl()
        {
            return string.Format("http://jbbs.livedoor.jp/{0}/{1}/subject.txt", Dir, Board);
        }

        /// <summary>
        /// 板情報用URLの作成
        /// </summary>
        public string GetBoardInfoUrl()
        {
            return string.Format("http://jbbs.livedoor.jp/bbs/api/setting.cgi/{0}/{1}/", Dir, Board);
        }

        /// <summary>
        /// 書きこみ用URLの作成
        /// </summary>
        public string GetKakikoUrl()
        {
            return string.Format("http://jbbs.livedoor.jp/bbs/write.cgi/{0}/{1}/{2}/", Dir, Board, Thread);
        }

        #endregion
    }
}
