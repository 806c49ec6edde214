// Stand-in for CoreTweet's Status and User (a tweet and its author, from the CoreTweet Twitter
// library). Only the members Bbs reads.
using System;

namespace CoreTweet
{
    public class Status
    {
        public string Text { get; internal set; }
        public User User { get; internal set; }
        public DateTimeOffset CreatedAt { get; internal set; }
    }

    public class User
    {
        public long Id { get; internal set; }
        public string ScreenName { get; internal set; }
    }
}
