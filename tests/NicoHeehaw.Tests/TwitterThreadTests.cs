/*
 * Tests TwitterThread through a CoreTweet library whose posts are kept in memory. A thread is
 * built from a hashtag with BbsUtility.Create and is read by polling GetNewList. The constructor
 * sets saved access tokens and Dispose puts back the earlier static values, so each test starts
 * from known credentials. The tests check that the thread's own post arrives with the tag
 * prepended, that retweets and ads are left out, and that a refused stream is reported once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Bbs;
using Bbs.Twitter;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// A hashtag thread against the CoreTweet stand-in (stubs/CoreTweet), whose posts live in memory.
    /// </summary>
    public class TwitterThreadTests : IDisposable
    {
        /// <summary>
        /// Const holds static state shared by every test, so the earlier values are kept here and
        /// restored in Dispose.
        /// </summary>
        private readonly string _savedToken = Const.twitterAccessToken;
        private readonly string _savedSecret = Const.twitterAccessSecret;

        public TwitterThreadTests()
        {
            // Saved tokens, so getTokens needs no PIN page.
            Const.twitterAccessToken = "test-access-token";
            Const.twitterAccessSecret = "test-access-secret";
        }

        public void Dispose()
        {
            Const.twitterAccessToken = _savedToken;
            Const.twitterAccessSecret = _savedSecret;
        }

        [Fact]
        public void KakikomiPostReachesTheHashtagThread()
        {
            // A random suffix gives each run its own tag, so posts held in memory from other tests
            // never match.
            string tag = "#kakikomi" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var thread = Assert.IsType<TwitterThread>(BbsUtility.Create(tag));
            try
            {
                Assert.Empty(thread.GetNewList()); // opens the stream

                thread.Kakikomi("", "", "hello from the test");

                var items = PollUntil(thread, list => list.Any(i => i.Text.EndsWith("hello from the test")));
                var item = Assert.Single(items);
                // The thread puts the tag and a space before the text, and Url is the tag itself.
                Assert.Equal(tag + " hello from the test", item.Text);
                Assert.Equal(tag, item.Url);
                // Numbering starts at 1 for the first item the thread reads.
                Assert.Equal(1, item.No);
            }
            finally
            {
                thread.Dispose();
            }
        }

        [Fact]
        public void RetweetsAndAdsAreLeftOut()
        {
            string tag = "#filter" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var thread = Assert.IsType<TwitterThread>(BbsUtility.Create(tag));
            try
            {
                Assert.Empty(thread.GetNewList()); // opens the stream

                // Another account posts a retweet and an ad on the tag before the thread's own post.
                var other = CoreTweet.Tokens.Create(Const.twitterConsumerKey, Const.twitterConsumerSecret, "other-token", "other-secret");
                other.Statuses.Update(new { status = "RT @someone: " + tag + " retweeted" });
                other.Statuses.Update(new { status = "【AD】 " + tag + " buy now" });
                thread.Kakikomi("", "", "plain post");

                var items = PollUntil(thread, list => list.Any(i => i.Text.EndsWith("plain post")));
                var item = Assert.Single(items);
                Assert.Equal(tag + " plain post", item.Text);
                // No is 1, so the left-out retweet and ad use up no numbers.
                Assert.Equal(1, item.No);
            }
            finally
            {
                thread.Dispose();
            }
        }

        [Fact]
        public void RefusedStreamIsShownOnceAndNotReopenedAtOnce()
        {
            // The empty token makes the stream connection fail.
            Const.twitterAccessToken = ""; // the stand-in refuses the stream when it connects
            var thread = Assert.IsType<TwitterThread>(BbsUtility.Create("#refused"));
            try
            {
                var items = thread.GetNewList();
                Thread.Sleep(1000);
                // The second read, 1 s later, must add nothing: the refusal is shown once and the
                // stream is not opened again at once.
                items.AddRange(thread.GetNewList());

                var item = Assert.Single(items.Cast<BbsResItem>());
                Assert.Equal("システム", item.Name);
                Assert.Equal("Not signed in.", item.Text);
            }
            finally
            {
                thread.Dispose();
            }
        }

        /// <summary>Collects GetNewList results until done holds, for up to 30 s.</summary>
        private static List<BbsResItem> PollUntil(TwitterThread thread, Func<List<BbsResItem>, bool> done)
        {
            var items = new List<BbsResItem>();
            var watch = Stopwatch.StartNew();
            // done is checked before the first read, so an already-satisfied condition returns an
            // empty list.
            while (!done(items))
            {
                // On timeout the message lists every text collected so far.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "timed out; got: " + string.Join(" | ", items.Select(i => i.Text)));
                Thread.Sleep(50);
                items.AddRange(thread.GetNewList().Cast<BbsResItem>());
            }
            return items;
        }
    }
}
