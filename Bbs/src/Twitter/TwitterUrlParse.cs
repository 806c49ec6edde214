/*
 * Treats a hashtag string as the thread address: thread parsing accepts it when the "#.*" pattern
 * matches, board parsing fails, and each thread URL getter returns the original string unchanged.
 * The board, dat-list and posting URL getters throw, and TwitterThread calls only GetThreadUrl and
 * IsEnabled.
 */
using System;

namespace Bbs.Twitter
{
	public class TwitterUrlParse : IBbsUrlParse
	{
		public bool IsEnabled
		{
			get;
			private set;
		}
		
		public string Url
		{
			get;
			private set;
		}

		public TwitterUrlParse(string url, bool threadFlg)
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
			// The pattern matches from the first "#" onward, so the appended slash does not change
			// whether it matches.
			url = url + "/";
			var mathes = new string[] 
			{ 
				@"#.*"
			};
			var match = url.Match(mathes);
			if (match != null)
			{
				return true;
			}
			return false;
		}

		private bool ParseBoardUrl(string url)
		{
			return false;
		}

		/// <summary>
		/// スレッドへのURL
		/// </summary>
		/// <returns></returns>
		public string GetThreadUrl()
		{
            return Url;
		}
		/// <summary>
		/// 引数を指定して任意の板のスレへのURLを取得
		/// </summary>
		/// <param name="thread"></param>
		/// <returns></returns>
		public string GetThreadUrl(string thread)
		{
            return Url;
		}

		public string GetThreadDatUrl()
		{
			return Url;
		}

        public string GetBoradUrl()
        {
            throw new Exception();
        }

        public string GetBoradDatUrl()
        {
            throw new Exception();
		}

        public string GetBoardInfoUrl()
        {
            throw new Exception();
        }

        public string GetKakikoUrl()
        {
            throw new Exception();
        }
    }
}
