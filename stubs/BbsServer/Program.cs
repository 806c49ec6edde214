// Stand-in for the board servers, run on its own: BbsServer.exe PORT
// Seeds the boards, threads and posts from seed.txt beside the exe and serves them on 127.0.0.1:PORT.
using System;
using System.IO;
using System.Threading;

namespace BbsStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new BbsServer();
            Board board = null;
            BoardThread thread = null;

            // seed.txt：「URL 板名」で板、「* タイトル」でスレッド、「- 本文」でレス（\n で改行）、「wait 秒」
            foreach (var line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.txt")))
            {
                if (line.StartsWith("http://")) board = server.AddBoard(line.Substring(0, line.IndexOf(' ')), line.Substring(line.IndexOf(' ') + 1));
                if (line.StartsWith("* ")) thread = server.AddThread(board, line.Substring(2));
                if (line.StartsWith("- ")) server.AddPost(thread, line.Substring(2).Replace("\\n", "\n"));
                if (line.StartsWith("wait ")) server.PostWait = int.Parse(line.Substring(5));
            }

            server.Start(int.Parse(args[0]));
            Console.WriteLine("BbsServer 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
