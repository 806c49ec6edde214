using System.Linq;
using Bbs;
using Bbs.OpenCh;
using Bbs.Sc;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// Menus and thread lists read from the board server stand-in.
    /// </summary>
    [Collection("BbsServer")]
    public class BbsBoardTests
    {
        private readonly BbsServerFixture _f;

        public BbsBoardTests(BbsServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void OpenChRootとScRoot_メニューの板を返す()
        {
            var och = OpenChRoot.GetList();
            var sc = ScRoot.GetList();

            Assert.Contains(och, x => x.Url == "http://hayabusa.open2ch.net/livejupiter/" && x.Text == "なんでも実況J");
            Assert.DoesNotContain(och, x => x.Url.Contains(".2ch.sc/"));
            Assert.Contains(sc, x => x.Url == "http://viper.2ch.sc/news4vip/" && x.Text == "ニュー速VIP");
            // Menu entries are numbered from 1 in list order with no gaps, so a list of 40 must
            // have No values of exactly 1 to 40.
            Assert.Equal(Enumerable.Range(1, och.Count), och.Select(x => x.No));
            // 板の名前はメニューから
            Assert.Equal("ニュー速VIP", BbsUtility.Create("http://viper.2ch.sc/news4vip/").GetInfo().Title);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh, "")]
        [InlineData(BbsServerFixture.Sc, "")]
        [InlineData(BbsServerFixture.YY, "list板")]
        [InlineData(BbsServerFixture.Livedoor, "list板")]
        public void GetList_スレッドのタイトルとレス数と勢いを最後に書かれた順に返す(string site, string title)
        {
            // The thread added second is posted to last, so it must head the list. Its title holds
            // < and >, and these must come back as written.
            var old = _f.NewThread(site, "list", "一", "二");
            _f.Server.AddThread(old.Board, "新しい<スレ>", "一", "二", "三");

            var bbs = BbsUtility.Create(string.Format(site, "list"));
            var items = bbs.GetList().Cast<BbsThreadItem>().ToList();

            Assert.Equal(new[] { "新しい<スレ>", "listスレ" }, items.Select(x => x.Text));
            Assert.Equal(new[] { 1, 2 }, items.Select(x => x.No));
            Assert.Equal(new[] { 3, 2 }, items.Select(x => x.Count));
            // 立って１分以内のスレは１分として１日あたりのレス数
            Assert.Equal(new[] { 3 * 1440, 2 * 1440 }, items.Select(x => x.Ikioi));
            Assert.Equal(old.Url, items[1].Url);
            // Open2ch and 2ch.sc boards give an empty title here, while YY and したらば give the
            // board's name.
            Assert.Equal(title, bbs.GetInfo().Title);
        }

        [Theory]
        [InlineData(BbsServerFixture.OpenCh)]
        [InlineData(BbsServerFixture.Sc)]
        [InlineData(BbsServerFixture.YY)]
        public void GetList_AdThreadIgnoreの時はキーが9000000000より大きいスレを除く(string site)
        {
            var thread = _f.NewThread(site, "ad", "一");
            // A key above 9000000000 marks the thread as an ad. With the switch off it is still
            // listed, so the board shows two threads.
            _f.Server.AddThread(thread.Board, "広告").Key = 9000000001;
            var bbs = BbsUtility.Create(string.Format(site, "ad"));
            try
            {
                Assert.Equal(2, bbs.GetList().Count);
                Const.AdThreadIgnore = true;
                Assert.Equal(thread.Url, Assert.Single(bbs.GetList()).Url);
            }
            finally
            {
                // The switch is static and shared, so it is put back even when an assertion fails;
                // otherwise later list tests would run with ads filtered out.
                Const.AdThreadIgnore = false;
            }
        }
    }
}
