/*
 * Splits a board or thread URL into domain, board and thread key by trying a list of regular
 * expressions, and rebuilds the read.cgi, dat, subject.txt and bbs.cgi URLs from those parts. The
 * constructor chooses thread or board parsing and stores the result in IsEnabled. The pattern
 * lists are virtual, so a subclass can replace them and keep the parsing logic.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bbs.Sc
{
	public class ScUrlParse : IBbsUrlParse
	{
		public bool IsEnabled
		{
			get;
			protected set;
		}
		
		public string Url
		{
			get;
			protected set;
		}
		
		public string Domain
		{
			get;
			protected set;
		}
		
		public string Board
		{
			get;
			protected set;
		}
		
		public string Thread
		{
			get;
			protected set;
		}

		/// <summary>
		/// Group 1 is the domain, 2 the board and 3 the thread key, and both the read.cgi and dat
		/// forms give the same three groups.
		/// </summary>
		protected virtual string[] ThreadMathes
		{
			get
			{
                return new string[]
                    {
                        @"http://(.*?\.2ch\.sc)/test/read\.cgi/(\w+)/(\w+)/" 
                        , @"http://(.*?\.2ch\.sc)/(\w+)/dat/(\w+)\.dat" 
                    };
			}
		}
		
		protected virtual string[] BoardMathes
		{
			get
			{
                // The read.cgi pattern comes first so that "test" is not captured as the board;
                // ParseBoardUrl would reject it.
                return new string[]
                    {
                        @"http://(.*?\.2ch\.sc)/test/read\.cgi/(\w+)/" 
                        ,@"http://(.*?\.2ch\.sc)/(\w+)/subject\.txt" 
                        ,@"http://(.*?\.2ch\.sc)/(\w+)/" 
                    };}
		}


        public ScUrlParse(string url, bool threadFlg)
		{
			Url = url;

			if (threadFlg)
			{
				IsEnabled = ParseThreadUrl(url);
			}
			else
			{
				IsEnabled = ParseBoardUrl(url);
			}
		}

		private bool ParseThreadUrl(string url)
		{
			// The slash is appended so a read.cgi URL written without its trailing slash, e.g.
			// ".../read.cgi/news/123", still matches the pattern's final "/".
			url = url + "/";
			Match match = url.Match(ThreadMathes);
			if (match != null)
			{
				Domain = (1 < match.Groups.Count) ? match.Groups[1].Value : null;
				Board = (2 < match.Groups.Count) ? match.Groups[2].Value : null;
				Thread = (3 < match.Groups.Count) ? match.Groups[3].Value : null;
				// Parsing succeeds only with a non-empty thread key.
				if (Thread.HasValue())
				{
					return true;
				}
			}
			return false;
		}

		private bool ParseBoardUrl(string url)
		{
			url = url + "/";
			Match match = url.Match(BoardMathes);
			if (match != null)
			{
                Domain = (1 < match.Groups.Count) 
                    ? match.Groups[1].Value : null;
                Board = (2 < match.Groups.Count) 
                    ? match.Groups[2].Value : null;
				Thread = null;

				if (Board == "test")
				{
					return false;
				}

				if (Board.HasValue())
				{
					return true;
				}

				
			}
			return false;
		}

		/// <summary>
		/// スレッドへのURL
		/// </summary>
		/// <returns></returns>
		public string GetThreadUrl()
		{
			return GetThreadUrl(Thread);
		}
		/// <summary>
		/// 引数を指定して任意の板のスレへのURLを取得
		/// </summary>
		/// <param name="thread"></param>
		/// <returns></returns>
		public string GetThreadUrl(string thread)
		{
			return string.Format(
				"http://{0}/test/read.cgi/{1}/{2}/", Domain, Board, thread);
		}

		public string GetThreadDatUrl()
		{
			return string.Format(
				"http://{0}/{1}/dat/{2}.dat", Domain, Board, Thread);
		}

		public string GetBoradUrl()
		{
			return string.Format(
				"http://{0}/{1}/", Domain, Board);
		}

		public string GetBoradDatUrl()
		{
			return string.Format(
				"http://{0}/{1}/subject.txt", Domain, Board);
		}

		/// <summary>
		/// Posts go to the domain's bbs.cgi whatever the board and thread, which ScThread sends as
		/// form fields instead.
		/// </summary>
		public string GetKakikoUrl()
		{
			return string.Format(
				"http://{0}/test/bbs.cgi?guid=ON", Domain);
		}
    }
	
}
