// Stand-in for CoreTweet's OAuth (PIN-based sign-in of the CoreTweet Twitter library). The
// "authorize page" is a plain local HTML file that shows the PIN; any consumer key is accepted.
using System;
using System.IO;

namespace CoreTweet
{
    public static class OAuth
    {
        public class OAuthSession
        {
            public string ConsumerKey { get; internal set; }
            public string ConsumerSecret { get; internal set; }
            /// <summary>The page to open in a browser; it shows the PIN to type in.</summary>
            public Uri AuthorizeUri { get; internal set; }
            internal string Pin { get; set; }
        }

        /// <summary>Starts a sign-in; only "oob" (PIN) callbacks are supported.</summary>
        public static OAuthSession Authorize(string consumerKey, string consumerSecret, string oauthCallback = "oob")
        {
            if (oauthCallback != "oob")
            {
                throw new NotSupportedException("Only PIN (oob) sign-in is supported by this stand-in.");
            }
            var pin = new Random(Guid.NewGuid().GetHashCode()).Next(0, 10000000).ToString("D7");
            var requestToken = "request-" + Guid.NewGuid().ToString("N");

            var page = Path.Combine(Path.GetTempPath(), "coretweet-standin-pin-" + requestToken + ".html");
            File.WriteAllText(page,
                "<html><head><meta charset=\"utf-8\"><title>Twitter sign-in (stand-in)</title></head>" +
                "<body><p>PIN: <b>" + pin + "</b></p></body></html>");

            return new OAuthSession
            {
                ConsumerKey = consumerKey,
                ConsumerSecret = consumerSecret,
                AuthorizeUri = new Uri(page),
                Pin = pin,
            };
        }

        /// <summary>Ends a sign-in with the PIN shown on the session's page.</summary>
        public static Tokens GetTokens(OAuthSession session, string oauthVerifier)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            if (oauthVerifier == null || oauthVerifier.Trim() != session.Pin)
            {
                throw new ArgumentException("The PIN does not match this sign-in.", nameof(oauthVerifier));
            }
            return Tokens.Create(session.ConsumerKey, session.ConsumerSecret,
                "access-" + Guid.NewGuid().ToString("N"), "secret-" + Guid.NewGuid().ToString("N"));
        }
    }
}
