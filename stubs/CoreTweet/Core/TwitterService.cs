// Stand-in for the Twitter service behind the CoreTweet library: posts are kept in memory, for
// the whole process.
using System;
using System.Collections.Generic;
using System.Threading;
using CoreTweet.Streaming;

namespace CoreTweet.Core
{
    internal static class TwitterService
    {
        private static readonly object _gate = new object();
        private static readonly List<Status> _posts = new List<Status>();
        private static readonly Dictionary<string, User> _users = new Dictionary<string, User>();

        internal static int Count
        {
            get { lock (_gate) { return _posts.Count; } }
        }

        internal static Status Post(string accessToken, string text)
        {
            lock (_gate)
            {
                User user;
                // Any token, even null or empty, is accepted and mapped to a user made on its
                // first post, numbered from 1 in that order. The real Twitter service refuses a
                // post that has no valid credentials.
                string key = accessToken ?? "";
                if (!_users.TryGetValue(key, out user))
                {
                    long id = _users.Count + 1;
                    user = new User { Id = id, ScreenName = "user" + id };
                    _users.Add(key, user);
                }
                var status = new Status { Text = text, User = user, CreatedAt = DateTimeOffset.Now };
                _posts.Add(status);
                Monitor.PulseAll(_gate);
                return status;
            }
        }

        /// <summary>Posts from index start on whose text holds one of words (all if words is null), waiting for new ones; refused without a signed-in account.</summary>
        internal static IEnumerable<StreamingMessage> Listen(string accessToken, int start, string[] words)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new InvalidOperationException("Not signed in.");
            }
            int next = start;
            while (true)
            {
                Status status;
                lock (_gate)
                {
                    while (next >= _posts.Count)
                    {
                        Monitor.Wait(_gate);
                    }
                    status = _posts[next];
                    next++;
                }
                if (Matches(status.Text, words))
                {
                    yield return new StatusMessage { Status = status };
                }
            }
        }

        private static bool Matches(string text, string[] words)
        {
            if (words == null)
            {
                return true;
            }
            foreach (var word in words)
            {
                if (text.IndexOf(word.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
