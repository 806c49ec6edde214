using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using Bbs;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;
using NicoHeehaw.View.Live;
using Xunit;

namespace NicoHeehaw.Tests
{
    /// <summary>
    /// The managers joined as App joins them: the settings as SettingManager.Start makes them (Start
    /// itself shows a MessageBox), LiveManager and ResItemManager started and quit with each test,
    /// and the proxy (set by the fixture) at the board server stand-in.
    /// </summary>
    public abstract class ManagerTestBase : IDisposable
    {
        protected readonly BbsServerFixture F;

        protected ManagerTestBase(BbsServerFixture f)
        {
            F = f;
            // Replaced for every test: xUnit builds a new instance for each test and calls Dispose
            // after it, so a setting changed by one test is not seen by the next.
            SettingManager.NicoHeehaw = new NicoHeehawSet();
            SettingManager.History = new History();
            LiveManager.Start();
            ResItemManager.Start();
        }

        public void Dispose()
        {
            ResItemManager.Quit();
            LiveManager.Quit();
        }

        /// <summary>
        /// Polls until done holds, a minute at most.
        /// </summary>
        protected static void Wait(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                // Fails the test after 60 seconds. done is checked every 100 ms, so a wait can
                // overrun by up to one step.
                Assert.True(sw.Elapsed.TotalSeconds < 60, "待ちきれなかった");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// Posting, the post store, images, history and the settings files.
    /// </summary>
    [Collection("BbsServer")]
    public class FrameworkTests : ManagerTestBase
    {
        public FrameworkTests(BbsServerFixture f)
            : base(f)
        {
        }

        private static string ImageFolder
        {
            // The folder setting is taken relative to the folder of the assembly that holds
            // ImageManager.
            get { return Path.Combine(Path.GetDirectoryName(typeof(ImageManager).Assembly.Location), SettingManager.NicoHeehaw.ImageFolderPath); }
        }

        [Fact]
        public void Kakiko_書いたレスはLiveManagerから戻るとContainsTextが知りResItemManagerが番号で返す()
        {
            var thread = F.NewThread(BbsServerFixture.OpenCh, "kakikoman", "一", "二");
            var got = new ConcurrentQueue<BbsResItem>();
            var live = new LiveModule(thread.Url, "");
            // Every post the reader finds, old and new, is queued. The queue is concurrent because
            // the test thread polls it while posts arrive.
            live.NewResHander += (item, res) => res.ForEach(got.Enqueue);
            live.Load();
            try
            {
                KakikoManager.Kakiko(thread.Url, "", "sage", ">>1 への返事");
                // The two posts already there plus the one just written make three.
                Wait(() => got.Count == 3);
            }
            finally
            {
                live.Unload();
            }

            Assert.True(KakikoManager.ContainsText(got.Last()));
            // Only the post written through KakikoManager is known as its own; the thread's first
            // post is not.
            Assert.False(KakikoManager.ContainsText(got.First()));
            // 引用のポップアップは本文から ToRefRes で拾った番号で引く
            Assert.Equal(new[] { 1, 3 }, ResItemManager.Get(thread.Url, ">>3 >>1".ToRefRes()).Select(x => x.No));
        }

        [Theory]
        [InlineData("http://127.0.0.1/")]
        [InlineData("http://kakikono.open2ch.net/kakikono/")]
        public void Kakiko_対応しないURLと書き込めない板は断る(string url)
        {
            // Assert.Throws matches the exact type, so both calls must throw System.Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => KakikoManager.Kakiko(url, "", "", "本文"));
        }

        [Fact]
        public void ImageManager_Get_画像フォルダに一度だけ落とし失敗はnull()
        {
            // 画像のホストの代わり：/a.png だけ返し、ほかは 404。要求を数える
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var requests = 0;
            // Port 0 lets the system pick a free port, which is read back below to build the URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server loop ends when listener.Stop in finally makes AcceptTcpClient throw. As a
            // background thread, it never keeps the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var reader = new StreamReader(stream);
                            // The path is the second word of the request line, cut at ?, so
                            // /a.png?size=large is served as /a.png.
                            var ok = reader.ReadLine().Split(' ', '?')[1] == "/a.png";
                            // The request headers are read up to the blank line and ignored.
                            while (reader.ReadLine() != "") { }
                            Interlocked.Increment(ref requests);
                            var body = ok ? png : new byte[0];
                            // Each answer closes the connection, so every download is a new
                            // accepted client and adds one to the count.
                            var head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0}\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", ok ? "200 OK" : "404 Not Found", body.Length));
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // Stop
                }
            }) { IsBackground = true }.Start();
            var url = string.Format("http://127.0.0.1:{0}/a.png", ((IPEndPoint)listener.LocalEndpoint).Port);

            var path = ImageManager.Get(url);
            string query = null;
            try
            {
                Assert.StartsWith(ImageFolder, path);
                Assert.Equal(png, File.ReadAllBytes(path));
                // The second call finds the file already stored, so the count stays at 1.
                Assert.Equal(path, ImageManager.Get(url));
                Assert.Equal(1, requests);
                Assert.Null(ImageManager.Get(url.Replace("a.png", "none.png")));
                // 問い合わせ部分はファイル名に入れない
                query = ImageManager.Get(url + "?size=large");
                Assert.Equal(".png", Path.GetExtension(query));
            }
            finally
            {
                File.Delete(path);
                if (query != null) File.Delete(query);
                listener.Stop();
            }
        }

        [Fact]
        public void ImageManager_Quit_ImageCacheTime日より古い画像だけ消し0なら消さない()
        {
            Directory.CreateDirectory(ImageFolder);
            var old = Path.Combine(ImageFolder, "old.png");
            var recent = Path.Combine(ImageFolder, "recent.png");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            // Eight and six days old, one on either side of the 7-day limit set below.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-6));
            try
            {
                // 既定は 0（消さない）
                ImageManager.Quit();
                Assert.True(File.Exists(old));

                SettingManager.NicoHeehaw.ImageCacheTime = 7;
                ImageManager.Quit();
                Assert.False(File.Exists(old));
                // Only files older than ImageCacheTime days go: the 8-day file exceeds 7 and is
                // deleted, while the 6-day file stays.
                Assert.True(File.Exists(recent));
            }
            finally
            {
                File.Delete(old);
                File.Delete(recent);
            }
        }

        [Fact]
        public void History_履歴とNGを分けて持ち期限切れを消しURLで板とTwitterを選ぶ()
        {
            var history = new History();
            var later = DateTime.Now.AddDays(1);
            // later keeps every entry from expiring except the last one, which is given a time
            // already past.
            history.Add("http://a.open2ch.net/a/", "履歴", later);
            history.NGAdd("http://b.open2ch.net/b/", "NG", later);
            history.Add("http://jbbs.livedoor.jp/anime/100/", "したらば", later);
            history.Add("http://yy1.example.jp/board/", "YY", later);
            history.Add("#hash", "Twitter", later);
            history.Add("http://old.open2ch.net/yy/", "期限切れ", DateTime.Now.AddSeconds(-1));

            Assert.True(history.Contains("http://a.open2ch.net/a/"));
            Assert.False(history.NGContains("http://a.open2ch.net/a/"));
            Assert.True(history.NGContains("http://b.open2ch.net/b/"));
            Assert.False(history.Contains("http://b.open2ch.net/b/"));
            Assert.False(history.Contains("http://c.open2ch.net/c/"));
            // The したらば and YY-style boards are picked, in the order added. The open2ch addresses
            // and the hashtag are left out.
            Assert.Equal(new[] { "http://jbbs.livedoor.jp/anime/100/", "http://yy1.example.jp/board/" }, history.GetLivedoorYYBoardList().Select(x => x.Url));
            Assert.Equal(new[] { "#hash" }, history.GetTwitterList().Select(x => x.Url));

            history.RirekiClear();
            // RirekiClear drops only the expired entry; valid history and the NG list stay.
            Assert.False(history.Contains("http://old.open2ch.net/yy/"));
            Assert.True(history.Contains("http://a.open2ch.net/a/"));
            Assert.True(history.NGContains("http://b.open2ch.net/b/"));
        }

        [Fact]
        public void SettingManager_Quit_今の設定と履歴とクッキーを書く()
        {
            var cwd = Directory.GetCurrentDirectory();
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The working folder is switched to a new temporary one, which is put back and deleted
            // in finally.
            Directory.SetCurrentDirectory(dir);
            try
            {
                SettingManager.Cookies = new Framework.Manager.Setting.Cookies();
                SettingManager.NicoHeehaw.KakikoName = "名前";
                SettingManager.History.Add("http://a.open2ch.net/a/", "履歴", DateTime.Now.AddDays(1));
                Bbs.Cookies.AddCookies("quit", new CookieCollection { new Cookie("sid", "abc") });
                // The token is kept in Const and is copied into the settings when Quit writes
                // them, as the read-back below checks.
                Const.twitterAccessToken = "token";

                SettingManager.Quit();

                var set = Read<NicoHeehawSet>(SettingManager.NicoHeehawXmlPath);
                Assert.Equal("名前", set.KakikoName);
                Assert.Equal("token", set.TwitterAccessToken);
                Assert.True(Read<History>(SettingManager.HistoryXmlPath).Contains("http://a.open2ch.net/a/"));
                // The cookie added under the key quit comes back from the written file with its
                // value.
                Assert.Equal("abc", Read<Framework.Manager.Setting.Cookies>(SettingManager.CookieXmlPath).Items["quit"].Single().Value);

                // Main の無いファイルは読めて、作り直しの印（XmlReseted が false）になる
                SettingManager.NicoHeehaw.XmlReseted = true;
                SettingManager.NicoHeehaw.Main = null;
                SettingManager.Quit();
                Assert.False(Read<NicoHeehawSet>(SettingManager.NicoHeehawXmlPath).XmlReseted);
            }
            finally
            {
                // The static cookie and token are cleared so that other tests don't see them.
                Bbs.Cookies.Items.Remove("quit");
                Const.twitterAccessToken = null;
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Reads a file written by SettingManager with DataContractSerializer. T must be the type
        /// the file was written as.
        /// </summary>
        private static T Read<T>(string path)
        {
            using (var xr = XmlReader.Create(path))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(xr);
            }
        }
    }
}
