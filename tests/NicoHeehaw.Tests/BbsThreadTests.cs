using System.Linq;
using Bbs;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// Threads read and posted to through the board server stand-in.
    /// </summary>
    [Collection("BbsServer")]
    public class BbsThreadTests
    {
        private readonly BbsServerFixture _f;

        public BbsThreadTests(BbsServerFixture f)
        {
            _f = f;
        }

        /// <summary>
        /// Reads the whole thread when whole is true, otherwise only what came after the last read,
        /// cast to posts.
        /// </summary>
        private static BbsResItem[] Res(IBbs bbs, bool whole = false)
        {
            return (whole ? bbs.GetList() : bbs.GetNewList()).Cast<BbsResItem>().ToArray();
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        public void GetNewList_新しいレスだけを続きの番号で返し変化が無ければNotModified(string site)
        {
            var thread = _f.NewThread(site, "read", "一", "二<br>&");
            var bbs = BbsUtility.Create(thread.Url);

            var all = Res(bbs, true);
            Assert.Equal(new[] { "一", "二<br>&" }, all.Select(x => x.Text));
            Assert.Equal(new[] { 1, 2 }, all.Select(x => x.No));
            Assert.Equal("readスレ", bbs.GetInfo().Title);
            // With nothing new, these sites throw instead of returning an empty list.
            Assert.Throws<BbsNotModifiedException>(() => bbs.GetNewList());

            _f.Server.AddPost(thread, "三\n四", "名前", "sage");
            var res = Assert.Single(Res(bbs));
            Assert.Equal(3, res.No);
            // The newline posted as \n comes back as \r\n, and the name and mail fields come back
            // as given.
            Assert.Equal("三\r\n四", res.Text);
            Assert.Equal("名前", res.Name);
            Assert.Equal("sage", res.Mail);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        public void GetNewList_置き換わったdatは読み直してレス数を取り直し以後は続きを返す(string site)
        {
            var thread = _f.NewThread(site, "replace", "一", "二", "三");
            var bbs = BbsUtility.Create(thread.Url);
            Res(bbs, true);

            // ２番があぼーんされて dat が書き換わる
            _f.Server.ReplacePosts(thread, "一", "あぼーん", "三", "四");
            // After the dat is replaced, the reader reads it again but returns nothing, not even
            // the new fourth post. It only takes the count, 4, as its place.
            Assert.Empty(Res(bbs));
            Assert.Equal(4, bbs.GetInfo().CurrentNo);

            _f.Server.AddPost(thread, "五");
            var res = Assert.Single(Res(bbs));
            // Reading then resumes: the next post is numbered 5, one past the re-read count.
            Assert.Equal(5, res.No);
            Assert.Equal("五", res.Text);

            // 短い dat に置き換わると保存した位置が末尾を越える（416）ので始めから読み直す
            _f.Server.ReplacePosts(thread, "一");
            Assert.Empty(Res(bbs));
            Assert.Equal(1, bbs.GetInfo().CurrentNo);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        public void GetListとGetNewList_落ちたスレはBbsAboneException(string site)
        {
            var thread = _f.NewThread(site, "abone", "一");
            var bbs = BbsUtility.Create(thread.Url);
            Res(bbs, true);

            _f.Server.DropThread(thread);
            // Both the reader that already holds a place and a fresh reader of the same URL throw.
            Assert.Throws<BbsAboneException>(() => bbs.GetNewList());
            Assert.Throws<BbsAboneException>(() => BbsUtility.Create(thread.Url).GetList());

            // 人大杉のページは保存した位置を動かさないので、戻れば続きから読む
            _f.Server.DropThread(thread, false);
            _f.Server.AddPost(thread, "二");
            var res = Assert.Single(Res(bbs));
            Assert.Equal(2, res.No);
        }

        [Fact]
        public void したらば_GetNewList_新しいレスだけを続きの番号で返す()
        {
            var thread = _f.NewThread(BbsServerFixture.Livedoor, "read", "一", "二<br>&");
            // The limit set on the board comes back as ThreadMax.
            thread.Board.ThreadStop = 500;
            var bbs = BbsUtility.Create(thread.Url);

            var all = Res(bbs, true);
            Assert.Equal(new[] { "一", "二<br>&" }, all.Select(x => x.Text));
            Assert.Equal(new[] { 1, 2 }, all.Select(x => x.No));
            Assert.Equal("readスレ", bbs.GetInfo().Title);
            Assert.Equal(500, bbs.GetInfo().ThreadMax);
            // Unlike the sites above, したらば returns an empty list when nothing is new instead of
            // throwing.
            Assert.Empty(Res(bbs));

            _f.Server.AddPost(thread, "三\n四", "名前", "sage");
            var res = Assert.Single(Res(bbs));
            Assert.Equal(3, res.No);
            Assert.Equal("三\r\n四", res.Text);
            Assert.Equal("名前", res.Name);
            Assert.Equal("sage", res.Mail);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh, true)]
        [InlineData(BbsServerFixture.Sc, true)]
        [InlineData(BbsServerFixture.YY, true)]
        [InlineData(BbsServerFixture.Livedoor, false)]
        public void Kakikomi_確認ページを経て書き込まれる(string site, bool confirm)
        {
            var thread = _f.NewThread(site, "kakiko", "一");
            var bbs = BbsUtility.Create(thread.Url);
            Res(bbs, true);
            // Cleared so that only the confirmation page seen by this post is checked.
            _f.Confirmed = null;

            bbs.Kakikomi("名前", "sage", "書いた\n二行目");

            // したらばには確認ページが無い
            Assert.Equal(confirm, _f.Confirmed != null && _f.Confirmed.StartsWith("「kakikoスレ」に書き込みます。\r\n"));
            // The earlier whole read set the place at 1, so only the new post comes back, numbered
            // 2.
            var res = Assert.Single(Res(bbs));
            Assert.Equal(2, res.No);
            Assert.Equal("書いた\r\n二行目", res.Text);
            Assert.Equal("名前", res.Name);
            Assert.Equal("sage", res.Mail);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        public void Kakikomi_続けて書くと待ち時間付きで断られる(string site)
        {
            var thread = _f.NewThread(site, "wait", "一");
            var bbs = BbsUtility.Create(thread.Url);
            // The server refuses a second post within 30 seconds. The value is reset in finally
            // because the whole collection shares the server.
            _f.Server.PostWait = 30;
            try
            {
                bbs.Kakikomi("", "", "一回目");
                var ex = Assert.Throws<BbsKakikoException>(() => bbs.Kakikomi("", "", "二回目"));
                Assert.Equal(30, ex.KakikoTime);
                // Two posts: the thread's first, and the one accepted before the refusal.
                Assert.Equal(2, thread.Posts.Count);
            }
            finally
            {
                _f.Server.PostWait = 0;
            }
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        [InlineData(BbsServerFixture.Livedoor)]
        public void Kakikomi_本文が空だと待ち時間なしで断られる(string site)
        {
            var thread = _f.NewThread(site, "empty", "一");
            var bbs = BbsUtility.Create(thread.Url);

            var ex = Assert.Throws<BbsKakikoException>(() => bbs.Kakikomi("", "", ""));
            // An empty body is refused with no wait, and nothing reaches the thread.
            Assert.Equal(0, ex.KakikoTime);
            Assert.Contains("本文がありません！", ex.Message);
            Assert.Single(thread.Posts);
        }
    }
}
