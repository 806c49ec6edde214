// Stand-in for the board servers (open2ch, 2ch.sc, YY hosts, したらば): a small HTTP server on
// 127.0.0.1 that the program reaches as its proxy, so requests carry the real host names.
// Every answer is computed from the boards, threads and posts it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace BbsStub
{
    public class BbsServer
    {
        private readonly object _lock = new object();
        private readonly List<Board> _boards = new List<Board>();
        // 書き込み確認で渡したクッキー → その人の最後の書き込み時刻
        private readonly Dictionary<string, DateTime> _clients = new Dictionary<string, DateTime>();
        private TcpListener _listener;

        /// <summary>
        /// 同じ人が続けて書き込むまでに待つ秒数（593）
        /// </summary>
        public int PostWait { get; set; }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        #region 状態

        public Board AddBoard(string url, string name)
        {
            lock (_lock)
            {
                var board = new Board { Url = url, Name = name };
                _boards.Add(board);
                return board;
            }
        }

        public BoardThread AddThread(Board board, string title, params string[] texts)
        {
            lock (_lock)
            {
                var key = (long)(Now() - Data.Epoch).TotalSeconds;
                var thread = new BoardThread { Board = board, Title = title, Key = board.Threads.Select(x => x.Key + 1).Concat(new[] { key }).Max() };
                board.Threads.Add(thread);
                foreach (var text in texts)
                {
                    AddPost(thread, text);
                }
                return thread;
            }
        }

        public Post AddPost(BoardThread thread, string text, string name = "名無しさん", string mail = "")
        {
            lock (_lock)
            {
                // 同じ秒のレスは１秒ずらす（Last-Modified で差分が見えるように）
                var time = Now();
                if (thread.Posts.Any() && time <= thread.LastModified) time = thread.LastModified.AddSeconds(1);
                // Each post gets a new random 8-character ID, unlike 2ch-style boards, which give
                // one poster the same ID for the day. Only posts made through bbs.cgi have it
                // replaced with the poster's cookie value.
                var post = new Post { Name = name, Mail = mail, Text = text, Time = time, Id = NewId() };
                thread.Posts.Add(post);
                return post;
            }
        }

        /// <summary>
        /// dat の置き換え（レスを texts で入れ替える。時刻は前のレスより後）
        /// </summary>
        public void ReplacePosts(BoardThread thread, params string[] texts)
        {
            lock (_lock)
            {
                var count = thread.Posts.Count;
                foreach (var text in texts)
                {
                    AddPost(thread, text);
                }
                thread.Posts.RemoveRange(0, count);
            }
        }

        public void DropThread(BoardThread thread, bool dropped = true)
        {
            lock (_lock)
            {
                thread.Dropped = dropped;
            }
        }

        private static DateTime Now()
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        #endregion

        #region 通信

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = _listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ => Handle(client));
                    }
                }
                catch (Exception)
                {
                    // Stop
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Handle(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.GetEncoding("iso-8859-1"));
                    var request = reader.ReadLine().Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (var line = reader.ReadLine(); line != ""; line = reader.ReadLine())
                    {
                        var i = line.IndexOf(':');
                        headers[line.Substring(0, i)] = line.Substring(i + 1).Trim();
                    }
                    var url = request[1].StartsWith("/") ? "http://" + headers["Host"] + request[1] : request[1];

                    // フォームは url-encode 済みなので ASCII のまま読む
                    var body = "";
                    string length;
                    if (headers.TryGetValue("Content-Length", out length))
                    {
                        if (headers.ContainsKey("Expect")) Send(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                        var buffer = new char[int.Parse(length)];
                        for (var n = 0; n < buffer.Length; ) n += reader.Read(buffer, n, buffer.Length - n);
                        body = new string(buffer);
                    }

                    byte[] response;
                    lock (_lock)
                    {
                        response = Answer(url, headers, body);
                    }
                    Send(stream, response);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        private static void Send(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static byte[] Reply(int status, byte[] body, string type, params string[] headers)
        {
            var reason = new Dictionary<int, string> { { 200, "OK" }, { 206, "Partial Content" }, { 304, "Not Modified" }, { 404, "Not Found" }, { 416, "Requested Range Not Satisfiable" } };
            // プロキシとして答えるので Proxy-Connection でも閉じると伝える（無いと Mono が閉じた接続を使い回す）
            var head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\nProxy-Connection: close\r\n{4}\r\n",
                status, reason[status], type, body.Length, string.Concat(headers.Select(x => x + "\r\n")));
            return Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
        }

        private static byte[] Page(Encoding enc, string title, string body, params string[] headers)
        {
            var html = string.Format("<html><head><title>{0}</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset={1}\"></head>\n<body>{2}</body></html>\n", title, enc.WebName, body);
            return Reply(200, enc.GetBytes(html), "text/html", headers);
        }

        #endregion

        #region 応答

        private byte[] Answer(string url, Dictionary<string, string> headers, string body)
        {
            var sjis = Encoding.GetEncoding("shift_jis");
            var notFound = Reply(404, new byte[0], "text/plain");
            Match m;

            // 板一覧
            if ((m = Regex.Match(url, @"^http://menu\.(open2ch\.net|2ch\.sc)/bbsmenu\.html$")).Success)
            {
                var lines = _boards.Where(x => x.Host.EndsWith("." + m.Groups[1].Value)).Select(x => string.Format("<A HREF={0}>{1}</A><br>\n", x.Url, x.Name));
                return Reply(200, sjis.GetBytes(string.Concat(lines)), "text/html");
            }

            // 2ch 型の書き込み
            if ((m = Regex.Match(url, @"^http://([^/]+)/test/bbs\.cgi")).Success)
            {
                return BbsCgi(m.Groups[1].Value, headers, HttpUtility.ParseQueryString(body, sjis));
            }

            // したらばの cgi
            m = Regex.Match(url, @"^http://jbbs\.livedoor\.jp/bbs/(?:api/)?(\w+)\.cgi/(\w+/\d+/)(?:(\d+)/(?:(\d+)-)?)?$");
            var board = _boards.FirstOrDefault(x => x.Url == "http://jbbs.livedoor.jp/" + m.Groups[2].Value);
            if (m.Success && board != null)
            {
                var thread = board.Threads.FirstOrDefault(x => x.Key.ToString() == m.Groups[3].Value && !x.Dropped);
                switch (m.Groups[1].Value)
                {
                    case "setting":
                        return Reply(200, board.Encoding.GetBytes(string.Format("BBS_TITLE={0}\nBBS_THREAD_STOP={1}\n", board.Name, board.ThreadStop)), "text/plain");
                    case "rawmode":
                        return Reply(200, board.Encoding.GetBytes(thread == null ? "" : thread.Raw(m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 1)), "text/plain");
                    case "write":
                        return WriteCgi(thread, HttpUtility.ParseQueryString(body, board.Encoding));
                }
            }

            // 板のページ、subject.txt、dat
            m = Regex.Match(url, @"^(http://jbbs\.livedoor\.jp/\w+/\d+/|http://[^/]+/\w+/)(subject\.txt|dat/(\d+)\.dat)?$");
            board = _boards.FirstOrDefault(x => x.Url == m.Groups[1].Value);
            if (!m.Success || board == null) return notFound;
            if (m.Groups[2].Value == "subject.txt") return Reply(200, board.Encoding.GetBytes(board.Subject()), "text/plain");
            if (m.Groups[3].Success)
            {
                var thread = board.Threads.FirstOrDefault(x => x.Key.ToString() == m.Groups[3].Value);
                return thread == null ? notFound : Dat(thread, headers);
            }
            return Page(board.Encoding, HttpUtility.HtmlEncode(board.Name), "");
        }

        /// <summary>
        /// dat（Range: bytes=N- と If-Modified-Since に答える）
        /// </summary>
        private byte[] Dat(BoardThread thread, Dictionary<string, string> headers)
        {
            var sjis = Encoding.GetEncoding("shift_jis");
            if (thread.Dropped) return Page(sjis, "もうずっと人大杉", "このスレッドは過去ログ倉庫に格納されています。");

            var data = sjis.GetBytes(thread.Dat());
            var lastModified = "Last-Modified: " + thread.LastModified.ToString("r", CultureInfo.InvariantCulture);
            string since, range;
            if (headers.TryGetValue("If-Modified-Since", out since)
                && thread.LastModified <= DateTime.ParseExact(since, "r", CultureInfo.InvariantCulture))
            {
                return Reply(304, new byte[0], "text/plain", lastModified);
            }
            if (!headers.TryGetValue("Range", out range)) return Reply(200, data, "text/plain", lastModified);

            // A Range with no start, such as bytes=-500, makes int.Parse throw here. Handle then
            // only logs the error and closes the connection with no reply, whereas an HTTP server
            // answers such a range with 206 or ignores it with 200.
            var from = int.Parse(Regex.Match(range, @"bytes=(\d+)-").Groups[1].Value);
            if (data.Length <= from) return Reply(416, new byte[0], "text/plain", "Content-Range: bytes */" + data.Length);
            return Reply(206, data.Skip(from).ToArray(), "text/plain", lastModified,
                string.Format("Content-Range: bytes {0}-{1}/{2}", from, data.Length - 1, data.Length));
        }

        /// <summary>
        /// 2ch 型の書き込み：クッキーの無い初回は確認画面、空の本文と連投はエラー
        /// </summary>
        private byte[] BbsCgi(string host, Dictionary<string, string> headers, System.Collections.Specialized.NameValueCollection form)
        {
            var sjis = Encoding.GetEncoding("shift_jis");
            var board = _boards.FirstOrDefault(x => x.Url == "http://" + host + "/" + form["bbs"] + "/");
            var thread = board == null ? null : board.Threads.FirstOrDefault(x => x.Key.ToString() == form["key"] && !x.Dropped);
            if (thread == null) return Error(sjis, "そんな板orスレッドないです。");

            string cookie;
            headers.TryGetValue("Cookie", out cookie);
            var sid = Regex.Match(cookie ?? "", @"(?:^|;\s*)sid=(\w+)").Groups[1].Value;
            DateTime last;
            if (!_clients.TryGetValue(sid, out last))
            {
                sid = NewId();
                _clients[sid] = DateTime.MinValue;
                var notice = string.Format("「{0}」に書き込みます。<br>・投稿者は、投稿に関して発生する責任が全て投稿者に帰すことを承諾します。", HttpUtility.HtmlEncode(thread.Title));
                var inputs = string.Format("<input type=hidden name=bbs value={0}>\n<input type=hidden name=key value={1}>\n<input type=hidden name=time value={2}>\n",
                    form["bbs"], form["key"], (long)(Now() - Data.Epoch).TotalSeconds);
                return Page(sjis, "■ 書き込み確認 ■",
                    "<font size=+1 color=#FF0000><b>書きこみ＆クッキー確認</b></font><ul><br><br><b> </b><br>" + notice + "<br><br></b>\n"
                    + "<form method=POST action=\"../test/bbs.cgi?guid=ON\">\n" + inputs + "<input type=submit value=\"上記全てを承諾して書き込む\" name=\"submit\">\n</form></ul>",
                    "Set-Cookie: sid=" + sid + "; path=/");
            }
            if (string.IsNullOrWhiteSpace(form["MESSAGE"])) return Error(sjis, "本文がありません！");
            if ((DateTime.UtcNow - last).TotalSeconds < PostWait) return Error(sjis, string.Format("593 {0} sec たたないと書けません。", PostWait));

            _clients[sid] = DateTime.UtcNow;
            AddPost(thread, form["MESSAGE"], string.IsNullOrEmpty(form["FROM"]) ? "名無しさん" : form["FROM"], form["mail"] ?? "").Id = sid;
            return Page(sjis, "書きこみました。", "書きこみが終わりました。<br><br>");
        }

        /// <summary>
        /// したらばの書き込み
        /// </summary>
        private byte[] WriteCgi(BoardThread thread, System.Collections.Specialized.NameValueCollection form)
        {
            var euc = Encoding.GetEncoding("EUC-JP");
            if (thread == null) return Error(euc, "スレッドがありません。");
            if (string.IsNullOrWhiteSpace(form["MESSAGE"])) return Error(euc, "本文がありません！");
            // The post is added however long the thread already is, here and in BbsCgi, unlike
            // したらば and 2ch-style servers, which stop taking posts once a thread reaches its limit.
            // ThreadStop is only reported by setting.cgi.
            AddPost(thread, form["MESSAGE"], string.IsNullOrEmpty(form["NAME"]) ? "名無しさん" : form["NAME"], form["MAIL"] ?? "");
            return Page(euc, "書きこみました。", "書きこみが終わりました。<br><br>");
        }

        private static byte[] Error(Encoding enc, string message)
        {
            return Page(enc, "ＥＲＲＯＲ！", "<b>ＥＲＲＯＲ：" + message + "<br></b>");
        }

        #endregion
    }
}
