using System;
using Bbs;
using BbsStub;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// The board server stand-in (stubs/BbsServer) on a free port, with Bbs.Const's proxy setting
    /// pointed at it, and a confirmation handler that accepts every post.
    /// </summary>
    public class BbsServerFixture : IDisposable
    {
        // 板の URL（{0} は試験ごとの名前。2ch 型はホストも分けるので、書き込み確認はホストごとに初回だけ出る）
        public const string OpenCh = "http://{0}.open2ch.net/{0}/";
        public const string Sc = "http://{0}.2ch.sc/{0}/";
        public const string YY = "http://yy{0}.example.jp/{0}/";
        public const string Livedoor = "http://jbbs.livedoor.jp/{0}/100/";

        public BbsServer Server { get; } = new BbsServer();

        /// <summary>
        /// The last confirmation text shown, null when none.
        /// </summary>
        public string Confirmed { get; set; }

        public BbsServerFixture()
        {
            // メニューは初回の取得でキャッシュされるので、メニューに載せる板は先に作る
            Server.AddBoard("http://hayabusa.open2ch.net/livejupiter/", "なんでも実況J");
            Server.AddBoard("http://viper.2ch.sc/news4vip/", "ニュー速VIP");
            Server.Start(0);
            Const.ProxyHost = "127.0.0.1";
            Const.ProxyPort = Server.Port;
            Event.BbsKakikoConfirm += Confirm;
        }

        private void Confirm(object sender, BbsKakikoConfirmEventArgs e)
        {
            Confirmed = e.Message;
            e.Handled = true;
        }

        /// <summary>
        /// A board at string.Format(site, name) named name + "板", and a thread on it titled name + "スレ".
        /// </summary>
        public BoardThread NewThread(string site, string name, params string[] texts)
        {
            return Server.AddThread(Server.AddBoard(string.Format(site, name), name + "板"), name + "スレ", texts);
        }

        public void Dispose()
        {
            Event.BbsKakikoConfirm -= Confirm;
            Const.ProxyHost = null;
            Server.Stop();
        }
    }

    [CollectionDefinition("BbsServer")]
    public class BbsServerCollection : ICollectionFixture<BbsServerFixture>
    {
    }
}
