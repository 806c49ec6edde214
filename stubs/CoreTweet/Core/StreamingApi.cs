// Stand-in for CoreTweet's streaming API (the Streaming API of the CoreTweet Twitter library):
// a stream gives the in-memory service's later posts.
using System;
using System.Collections.Generic;
using CoreTweet.Streaming;

namespace CoreTweet.Core
{
    public class StreamingApi
    {
        private readonly Tokens _tokens;

        internal StreamingApi(Tokens tokens)
        {
            _tokens = tokens;
        }

        /// <summary>
        /// Opens a stream of the posts made after this call; with a "track" parameter, only those
        /// whose text contains one of its comma-separated words (ignoring case). Enumerating it
        /// blocks waiting for new posts and never ends by itself. As with a real connection, an
        /// account that isn't signed in is refused when the enumeration starts.
        /// </summary>
        public IEnumerable<StreamingMessage> StartStream(StreamingType type, StreamingParameters parameters)
        {
            string[] words = null;
            object track;
            if (parameters != null && parameters.Parameters.TryGetValue("track", out track) && track != null)
            {
                words = track.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            return TwitterService.Listen(_tokens.AccessToken, TwitterService.Count, words);
        }
    }
}
