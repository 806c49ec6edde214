/*
 * Holds a hashtag stream's state: the title is looked up in TwitterRoot's fixed list, ThreadMax is
 * int.MaxValue so there is no upper bound, and CurrentNo starts at 0.
 */
namespace Bbs.Twitter
{
	public class TwitterBbsInfo : IBbsInfo
	{
		public string Url
		{
			get;
			set;
		}
		public string Title
		{
			get;
			set;
		}

		/// <summary>
		/// 取得可能な最後の書き込み番号
		/// </summary>
		public int ThreadMax
		{
			get;
			set;
		}

		/// <summary>
		/// 現在取得済みの書き込み番号
		/// </summary>
		public int CurrentNo
		{
			get;
			set;
		}

        public TwitterBbsInfo(TwitterUrlParse p)
        {
			Url = p.Url;
			Title = TwitterRoot.FindTitle(p.Url);
			ThreadMax = int.MaxValue;
			CurrentNo = 0;
        }
	}
}
