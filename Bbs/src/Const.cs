/*
 * Process-wide settings shared by the Bbs code: tuning numbers, line endings, proxy details and
 * Twitter credentials.
 */
namespace Bbs
{
    public class Const
    {
        public static bool AdThreadIgnore = false;
        /// <summary>
        /// ParseIkioi uses this as the minimum thread age in seconds.
        /// </summary>
        public const int 勢い調整 = 60;
        /// <summary>
        /// The line break that the text parsers in Extensions put in place of each &lt;br&gt;.
        /// </summary>
        public const string Enter = "\r\n";

        /// <summary>
        /// プロキシ使用時のホスト
        /// </summary>
        public static string ProxyHost;

        /// <summary>
        /// プロキシ使用時のポート
        /// </summary>
        public static int ProxyPort;

        /// <summary>
        /// プロキシ使用時のUserAgent
        /// </summary>
        public static string ProxyUserAgent = "Monazilla/1.00";

        #region twitter

        public static string twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
        public static string twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

        /// <summary>
        /// These stay null until something assigns them.
        /// </summary>
        public static string twitterAccessToken = null;
        public static string twitterAccessSecret = null;

        public static bool twitterFilter = true;

        #endregion
    }
}
