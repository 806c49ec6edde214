/*
 * Supplies a fixed list of broadcaster hashtags used as thread URLs, finds a display title by
 * exact hashtag match, and produces API tokens. getTokens builds tokens from stored credentials
 * when an access token exists. Otherwise it runs the PIN-based OAuth flow and saves the resulting
 * access pair in Const for later calls.
 */
using System.Collections.Generic;

namespace Bbs.Twitter
{
    public static class TwitterRoot
    {
        /// <summary>
        /// 初期化しておく
        /// </summary>
        static TwitterRoot()
        {
        }

        /// <summary>
        /// A new list is built on every call, and each entry has No 1 and zero counts.
        /// </summary>
        public static List<BbsThreadItem> GetList()
        {
            return new List<BbsThreadItem>() {
                new BbsThreadItem() { No = 1, Text = "NHK(#nhk)", Url = "#nhk", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "Eテレ(#etv)", Url = "#etv", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "日テレ(#ntv)", Url = "#ntv", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "テレビ朝日(#tvasahi)", Url = "#tvasahi", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "TBS(#tbs)", Url = "#tbs", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "TV Tokyo(#tvtokyo)", Url = "#tvtokyo", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "フジテレビ(#fujitv)", Url = "#fujitv", Count = 0, Ikioi = 0},
                new BbsThreadItem() { No = 1, Text = "Tokyo MX(#tokyomx)", Url = "#tokyomx", Count = 0, Ikioi = 0},
             };
        }


        /// <summary>
        /// An exact match is needed, e.g. "#nhk" gives "NHK(#nhk)", and any other string gives "".
        /// </summary>
        public static string FindTitle(string url)
        {
            List<BbsThreadItem> list = GetList();
            foreach (var item in list)
            {
                if (url == item.Url)
                    return item.Text;
            }
            return "";
        }
        public static CoreTweet.Tokens getTokens()
        {
            CoreTweet.Tokens token = null;

            if (Const.twitterAccessToken != null)
            {
                var consumerKey = Const.twitterConsumerKey;
                var consumerSecret = Const.twitterConsumerSecret; 
                var accessToken = Const.twitterAccessToken;
                var accessSecret = Const.twitterAccessSecret;
                token = CoreTweet.Tokens.Create(consumerKey, consumerSecret, accessToken, accessSecret);
            }

            // The PIN flow opens the authorization page in the default browser and waits on an
            // input box until the user enters the PIN.
            if (token == null)
            {
                var session = CoreTweet.OAuth.Authorize(Const.twitterConsumerKey, Const.twitterConsumerSecret, "oob");

                var uri = session.AuthorizeUri;
                System.Diagnostics.Process.Start(uri.ToString());

                var pin = Microsoft.VisualBasic.Interaction.InputBox("PINを入力してください。", "Twitter認証", "", 200, 100);

                token = CoreTweet.OAuth.GetTokens(session, pin);

                // Saving the access pair is enough for the next call to take the stored-credential
                // branch.
                Const.twitterAccessToken = token.AccessToken;
                Const.twitterAccessSecret = token.AccessTokenSecret;
            }

            return token;
        }
    }
}
