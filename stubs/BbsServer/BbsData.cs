// Stand-in for the board servers (open2ch, 2ch.sc, YY hosts, したらば): the boards, threads and
// posts they keep, and the texts they build from them (subject.txt, dat, rawmode).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;

namespace BbsStub
{
    /// <summary>
    /// 板。Url は http://HOST/BOARD/ （したらばは http://jbbs.livedoor.jp/DIR/BBS/）
    /// </summary>
    public class Board
    {
        public string Url { get; internal set; }
        public string Name { get; internal set; }
        public int ThreadStop { get; set; } = 1000;
        public List<BoardThread> Threads { get; } = new List<BoardThread>();

        public string Host { get { return new Uri(Url).Host; } }
        public bool IsLivedoor { get { return Host == "jbbs.livedoor.jp"; } }
        public Encoding Encoding { get { return Encoding.GetEncoding(IsLivedoor ? "EUC-JP" : "shift_jis"); } }

        /// <summary>
        /// subject.txt（最後に書き込まれた順）
        /// </summary>
        public string Subject()
        {
            // Threads are ordered by their last post whatever its mail field, unlike 2ch-style
            // boards, where a post with sage in the mail field leaves its thread where it was in
            // subject.txt.
            var threads = Threads.Where(x => !x.Dropped).OrderByDescending(x => x.LastModified).ToList();
            if (IsLivedoor && threads.Any())
            {
                // したらばは先頭のスレッドを最後にもう一度
                threads.Add(threads[0]);
            }
            var format = IsLivedoor ? "{0}.cgi,{1}({2})\n" : "{0}.dat<>{1} ({2})\n";
            return string.Concat(threads.Select(x => string.Format(format, x.Key, Data.Html(x.Title), x.Posts.Count)));
        }
    }

    /// <summary>
    /// スレッド。Key はスレッドを立てた時刻（unix 秒）
    /// </summary>
    public class BoardThread
    {
        public Board Board { get; internal set; }
        public long Key { get; set; }
        public string Title { get; internal set; }
        public List<Post> Posts { get; } = new List<Post>();
        public bool Dropped { get; internal set; }

        public DateTime LastModified { get { return Posts.Count == 0 ? Data.Epoch.AddSeconds(Key) : Posts.Last().Time; } }

        /// <summary>
        /// read.cgi の URL
        /// </summary>
        public string Url
        {
            get
            {
                var uri = new Uri(Board.Url);
                return string.Format(Board.IsLivedoor ? "http://{0}/bbs/read.cgi{1}{2}/" : "http://{0}/test/read.cgi{1}{2}/", uri.Host, uri.AbsolutePath, Key);
            }
        }

        /// <summary>
        /// dat：name&lt;&gt;mail&lt;&gt;date ID:xx&lt;&gt; text &lt;&gt;title（タイトルは１行目のみ）
        /// </summary>
        public string Dat()
        {
            var sb = new StringBuilder();
            for (var i = 0; i < Posts.Count; i++)
            {
                var p = Posts[i];
                sb.AppendFormat("{0}<>{1}<>{2} ID:{3}<> {4} <>{5}\n", Data.Html(p.Name), Data.Html(p.Mail), Data.Date(p.Time), p.Id,
                    Data.Html(p.Text).Replace("\n", " <br> "), i == 0 ? Data.Html(Title) : "");
            }
            return sb.ToString();
        }

        /// <summary>
        /// したらば rawmode：no&lt;&gt;name&lt;&gt;mail&lt;&gt;date&lt;&gt;text&lt;&gt;title&lt;&gt;id（from 番以降、タイトルは返す１行目のみ）
        /// </summary>
        public string Raw(int from)
        {
            var sb = new StringBuilder();
            for (var i = Math.Max(from, 1) - 1; i < Posts.Count; i++)
            {
                var p = Posts[i];
                sb.AppendFormat("{0}<>{1}<>{2}<>{3}<>{4}<>{5}<>{6}\n", i + 1, Data.Html(p.Name), Data.Html(p.Mail), Data.Date(p.Time),
                    Data.Html(p.Text).Replace("\n", "<br>"), sb.Length == 0 ? Data.Html(Title) : "", p.Id);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// レス。Time は UTC（秒単位）
    /// </summary>
    public class Post
    {
        public string Name { get; internal set; }
        public string Mail { get; internal set; }
        public string Text { get; internal set; }
        public string Id { get; internal set; }
        public DateTime Time { get; internal set; }
    }

    static class Data
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static string Html(string text)
        {
            return HttpUtility.HtmlEncode(text.Replace("\r\n", "\n"));
        }

        /// <summary>
        /// 日本時間で 2024/05/01(水) 12:34:56
        /// </summary>
        public static string Date(DateTime time)
        {
            var jst = time.AddHours(9);
            return jst.ToString("yyyy/MM/dd(", CultureInfo.InvariantCulture) + "日月火水木金土"[(int)jst.DayOfWeek]
                + jst.ToString(") HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
