/*
 * Tests LiveModule against a running board server, recording what its three events raise into
 * concurrent queues and asserting on those records. Load attaches the handlers, and each test then
 * changes server state or settings and waits until the queues show the expected result. The tests
 * cover passing only new posts, stretching and shrinking the interval, dropping deleted threads,
 * moving on from a full thread, and the timer stopping after Unload. Settings are changed on the
 * shared SettingManager.NicoHeehaw before each module is built.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using BbsStub;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.View.Live;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// The comment window's LiveModule served by LiveManager, on threads of the board server stand-in.
    /// </summary>
    [Collection("BbsServer")]
    public class LiveModuleTests : ManagerTestBase
    {
        /// <summary>
        /// One TickHander call, read inside it: the threads' URLs, and the first one's title line
        /// and interval.
        /// </summary>
        private class Tick
        {
            /// <summary>
            /// Taken inside the handler, so the record keeps the item list as it was at that tick;
            /// it is empty once every thread has been dropped.
            /// </summary>
            public string[] Urls;
            /// <summary>
            /// Null when the tick had no items, because FirstOrDefault finds nothing.
            /// </summary>
            public string Label;
            /// <summary>
            /// 0 when the tick had no items.
            /// </summary>
            public int DefalutSec;
        }

        /// <summary>
        /// One entry per NewResHander call, holding the numbers of the posts it delivered. The
        /// queues are concurrent because the handlers run on the module's own threads while the
        /// test thread reads them.
        /// </summary>
        private readonly ConcurrentQueue<int[]> _res = new ConcurrentQueue<int[]>();
        private readonly ConcurrentQueue<Tick> _ticks = new ConcurrentQueue<Tick>();
        private readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();

        public LiveModuleTests(BbsServerFixture f)
            : base(f)
        {
        }

        /// <summary>
        /// All handlers are attached before Load, so no tick or post raised from the start of
        /// loading is missed.
        /// </summary>
        private LiveModule Load(string url)
        {
            var live = new LiveModule(url, "");
            live.NewResHander += (item, res) => _res.Enqueue(res.Select(x => x.No).ToArray());
            live.TickHander += items => _ticks.Enqueue(new Tick
            {
                Urls = items.Select(x => x.Url).ToArray(),
                Label = items.Select(x => x.LabelTitle).FirstOrDefault(),
                DefalutSec = items.Select(x => x.DefalutSec).FirstOrDefault(),
            });
            live.MessageHander += _messages.Enqueue;
            live.Load();
            return live;
        }

        /// <summary>
        /// A thread titled title with count posts.
        /// </summary>
        private BoardThread Add(Board board, string title, int count)
        {
            // Every post has the same body, so only the count matters; with a board's ThreadStop
            // it decides whether a thread counts as full.
            return F.Server.AddThread(board, title, Enumerable.Repeat("レス", count).ToArray());
        }

        [Fact]
        public void Load_新しいレスだけを渡し間隔を伸び縮みさせ落ちたスレを外しUnloadで止まる()
        {
            // 4000 is the lower limit for the interval. The label waited for below shows the
            // title, 2 posts and the 1000 maximum from the format.
            SettingManager.NicoHeehaw.LiveMinThreadTime = 4000;
            SettingManager.NicoHeehaw.Niconico.TitleFmt = "%t %c/%m %rs/%ds";
            var thread = F.NewThread(BbsServerFixture.OpenCh, "live", "一", "二");
            var live = Load(thread.Url);
            try
            {
                // 最初は全部。レスがあったので間隔は縮むが LiveMinThreadTime より短くはならない
                Wait(() => _ticks.Any(x => x.Label == "liveスレ 2/1000 3/4"));
                // Single proves the first load delivered both existing posts in one call.
                Assert.Equal(new[] { 1, 2 }, _res.Single());
                Assert.Equal(new[] { thread.Url }, _ticks.Last().Urls);

                // 変化が無ければ伸び、レスが来れば縮む
                Wait(() => _ticks.Last().DefalutSec == 4400);
                F.Server.AddPost(thread, "三");
                Wait(() => _ticks.Last().Label.StartsWith("liveスレ 3/1000 "));
                Assert.Equal(new[] { 3 }, _res.Last());
                // The new post shortens the interval again, but it stops at the 4000 floor.
                Assert.Equal(4000, _ticks.Last().DefalutSec);

                // 落ちたスレは外される
                F.Server.DropThread(thread);
                // The thread is removed from the item list rather than kept with an error.
                Wait(() => _ticks.Last().Urls.Length == 0);
            }
            finally
            {
                live.Unload();
            }
            // The tick count is taken after Unload and must not change over 3 seconds, which
            // proves the timer stopped.
            var count = _ticks.Count;
            Thread.Sleep(3000);
            Assert.Equal(count, _ticks.Count);
        }

        [Fact]
        public void Load_対応しないURLは断り登録を残さないのでほかのスレは読める()
        {
            var bad = new LiveModule("http://127.0.0.1/", "");
            LiveModule live = null;
            try
            {
                // Assert.Throws passes only for exactly Exception, not for a subclass.
                Assert.Throws<Exception>(() => bad.Load());
                live = Load(F.NewThread(BbsServerFixture.OpenCh, "afterbad", "一").Url);
                // Posts arriving on the second module show the failed Load did not block other
                // threads.
                Wait(() => _res.Any());
            }
            finally
            {
                live?.Unload();
                bad.Unload();
            }
        }

        [Fact]
        public void LiveThreadItem_間隔はLiveMaxThreadTimeより長くならない()
        {
            var item = new LiveThreadItem(F.NewThread(BbsServerFixture.OpenCh, "max", "一").Url);
            // Thirty lengthenings are far more than needed to reach the limit, so the assertion
            // checks the clamp rather than the growth step.
            for (var i = 0; i < 30; i++)
            {
                item.TimeLengthen();
            }
            Assert.Equal(SettingManager.NicoHeehaw.LiveMaxThreadTime, item.DefalutSec);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Tick_埋まったスレから似たタイトルの勢いのあるスレへ移りRuijiIdouが無ければ留まる(bool ruiji)
        {
            SettingManager.NicoHeehaw.RuijiIdou = ruiji;
            SettingManager.NicoHeehaw.LiveThreadMax = 2;
            // The board name includes ruiji, so the two theory cases use separate boards.
            var board = F.Server.AddBoard(string.Format(BbsServerFixture.Livedoor, "move" + ruiji), "板");
            // With ThreadStop 5, part1 and part5 (5 posts each) count as full.
            board.ThreadStop = 5;
            var full = Add(board, "実況スレ part1", 5);
            Add(board, "実況スレ part2", 1);
            var p3 = Add(board, "実況スレ part3", 3);
            var p4 = Add(board, "実況スレ part4", 2);
            Add(board, "実況スレ part5", 5);
            Add(board, "実況スレ part6 酒", 4);
            Add(board, "ぜんぜん違う話題のスレッド", 4);

            var live = Load(full.Url);
            try
            {
                if (ruiji)
                {
                    // The expected pair is part3 (3 posts) then part4 (2 posts), two URLs to match
                    // LiveThreadMax.
                    Wait(() => _ticks.Any(x => x.Urls.SequenceEqual(new[] { p3.Url, p4.Url })) && _messages.Contains("次スレに移動しました"));
                }
                else
                {
                    Wait(() => _res.Count == 1);
                    // The 3 s wait gives a move time to happen; the thread list must still be the
                    // full thread, with no message.
                    Thread.Sleep(3000);
                    Assert.Equal(new[] { full.Url }, _ticks.Last().Urls);
                    Assert.Empty(_messages);
                }
            }
            finally
            {
                live.Unload();
            }
        }

        [Fact]
        public void 勢いスレに移動_板で一番勢いのある埋まっていないスレへ移って読み続ける()
        {
            SettingManager.NicoHeehaw.IkioiIdou = true;
            var board = F.Server.AddBoard(string.Format(BbsServerFixture.Livedoor, "ikioi"), "板");
            board.ThreadStop = 5;
            var now = Add(board, "今のスレ", 1);
            Add(board, "埋まったスレ", 5);
            var best = Add(board, "別の話題", 3);
            Add(board, "静かなスレ", 2);

            var live = Load(now.Url);
            try
            {
                // 似たスレが見つからないまま約 10 分（類似スレ移動の 60 回目）たった時の状態にする
                typeof(LiveModule).GetMethod("SetStatus", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(live, new object[] { LiveModule.LiveStatusType.勢いスレに移動 });
                // best (3 posts) wins over 静かなスレ (2) and the full 埋まったスレ (5). Its existing posts 1
                // to 3 are delivered on arrival.
                Wait(() => _ticks.Any(x => x.Urls.SequenceEqual(new[] { best.Url })) && _res.Any(x => x.SequenceEqual(new[] { 1, 2, 3 })));

                F.Server.AddPost(best, "四");
                // After the move, only the new post, number 4, is passed on.
                Wait(() => _res.Last().SequenceEqual(new[] { 4 }));
            }
            finally
            {
                live.Unload();
            }
        }
    }
}
