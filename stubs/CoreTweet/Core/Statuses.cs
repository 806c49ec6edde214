// Stand-in for CoreTweet's statuses API (statuses/update of the CoreTweet Twitter library):
// posts go to the in-memory service of this stand-in.
using System;
using System.Reflection;

namespace CoreTweet.Core
{
    public class Statuses
    {
        private readonly Tokens _tokens;

        internal Statuses(Tokens tokens)
        {
            _tokens = tokens;
        }

        /// <summary>Posts; parameters is an object whose properties are the API parameters, e.g. new { status = "..." }.</summary>
        public Status Update(object parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            PropertyInfo property = parameters.GetType().GetProperty("status");
            string text = property == null ? null : property.GetValue(parameters, null) as string;
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentException("A \"status\" text is required.", nameof(parameters));
            }
            return TwitterService.Post(_tokens.AccessToken, text);
        }
    }
}
