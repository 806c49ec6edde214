// Stand-in for CoreTweet's Tokens (the signed-in account of the CoreTweet Twitter library), for
// building and testing Bbs without the library or the service. Only the members Bbs calls.
using CoreTweet.Core;

namespace CoreTweet
{
    public class Tokens
    {
        public string AccessToken { get; private set; }
        public string AccessTokenSecret { get; private set; }

        /// <summary>Posting (statuses/update), against the in-memory service.</summary>
        public Statuses Statuses { get; private set; }

        /// <summary>Streams of later posts, from the in-memory service.</summary>
        public StreamingApi Streaming { get; private set; }

        public static Tokens Create(string consumerKey, string consumerSecret, string accessToken, string accessSecret)
        {
            var tokens = new Tokens
            {
                AccessToken = accessToken,
                AccessTokenSecret = accessSecret,
            };
            tokens.Statuses = new Statuses(tokens);
            tokens.Streaming = new StreamingApi(tokens);
            return tokens;
        }
    }
}
