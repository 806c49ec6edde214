/*
 * Checks how BbsUtility sorts addresses by site and kind, using fixed strings and no server. A
 * read.cgi address is a thread, a folder-like address is a board, and a hashtag such as #実況 stands
 * for a Twitter thread. A host of no known site gives null or false.
 */
using Bbs;
using Xunit;

namespace NicoHeehaw.Tests
{
    public class BbsUtilityTests
    {
        [Fact]
        public void Create_URLに合うクラスを選ぶ()
        {
            Assert.IsType<Bbs.OpenCh.OpenChThread>(BbsUtility.Create("http://hayabusa.open2ch.net/test/read.cgi/livejupiter/1700000000/"));
            Assert.IsType<Bbs.Sc.ScThread>(BbsUtility.Create("http://viper.2ch.sc/test/read.cgi/news4vip/1700000000/"));
            Assert.IsType<Bbs.YY.YYThread>(BbsUtility.Create("http://yy21.kakiko.com/test/read.cgi/tv/1700000000/"));
            // したらば addresses carry a category and a number, anime/1234, before the key, and its
            // board address keeps both.
            Assert.IsType<Bbs.Livedoor.LivedoorThread>(BbsUtility.Create("http://jbbs.livedoor.jp/bbs/read.cgi/anime/1234/1700000000/"));
            Assert.IsType<Bbs.Twitter.TwitterThread>(BbsUtility.Create("#実況"));
            Assert.IsType<Bbs.OpenCh.OpenChBoard>(BbsUtility.Create("http://hayabusa.open2ch.net/livejupiter/"));
            Assert.IsType<Bbs.Sc.ScBoard>(BbsUtility.Create("http://viper.2ch.sc/news4vip/"));
            Assert.IsType<Bbs.YY.YYBoard>(BbsUtility.Create("http://yy21.kakiko.com/tv/"));
            Assert.IsType<Bbs.Livedoor.LivedoorBoard>(BbsUtility.Create("http://jbbs.livedoor.jp/anime/1234/"));
            // A host of no known site gives null rather than throwing.
            Assert.Null(BbsUtility.Create("http://example.com/"));
        }

        [Fact]
        public void ThreadToBoardUrl_スレッドから板を返す()
        {
            Assert.Equal("http://hayabusa.open2ch.net/livejupiter/", BbsUtility.ThreadToBoardUrl("http://hayabusa.open2ch.net/test/read.cgi/livejupiter/1700000000/"));
            // The dat file form is taken too: the folder before dat is the board.
            Assert.Equal("http://viper.2ch.sc/news4vip/", BbsUtility.ThreadToBoardUrl("http://viper.2ch.sc/news4vip/dat/1700000000.dat"));
            Assert.Equal("http://yy21.kakiko.com/tv/", BbsUtility.ThreadToBoardUrl("http://yy21.kakiko.com/test/read.cgi/tv/1700000000/"));
            Assert.Equal("http://jbbs.livedoor.jp/anime/1234/", BbsUtility.ThreadToBoardUrl("http://jbbs.livedoor.jp/bbs/read.cgi/anime/1234/1700000000/"));
            // A hashtag thread has no board, so the result is null.
            Assert.Null(BbsUtility.ThreadToBoardUrl("#実況"));
        }

        [Fact]
        public void IsBoradUrlとIsThreadUrl_板とスレッドを見分ける()
        {
            Assert.True(BbsUtility.IsBoradUrl("http://jbbs.livedoor.jp/anime/1234/"));
            // A thread address counts as a board address too, while a board address is not a
            // thread address.
            Assert.True(BbsUtility.IsBoradUrl("http://hayabusa.open2ch.net/test/read.cgi/livejupiter/1700000000/"));
            Assert.False(BbsUtility.IsBoradUrl("#実況"));
            Assert.True(BbsUtility.IsThreadUrl("#実況"));
            Assert.True(BbsUtility.IsThreadUrl("http://jbbs.livedoor.jp/bbs/read.cgi/anime/1234/1700000000/"));
            Assert.False(BbsUtility.IsThreadUrl("http://hayabusa.open2ch.net/livejupiter/"));
            Assert.False(BbsUtility.IsThreadUrl("http://example.com/"));
        }
    }
}
