/*
 * Limits the inherited URL parsing to hosts starting with "yy", with the same groups: domain,
 * board and, for threads, the thread key.
 */
namespace Bbs.YY
{
	using Bbs;
	using Bbs.Ch;

	public class YYUrlParse : ChUrlParse
	{
		protected override string[] ThreadMathes
		{
			get
			{
				return new string[] 
			    { 
				    @"http://(yy.*?)/test/read\.cgi/(\w+)/(\w+)/",
				    @"http://(yy.*?)/(\w+)/dat/(\w+)\.dat"
			    };
			}
		}
		
		protected override string[] BoardMathes
		{
			get
			{
				return new string[] 
			    { 
				    @"http://(yy.*?)/(\w+)/",
				    @"http://(yy.*?)/(\w+)/subject\.txt"
			    };
			}
		}

		public YYUrlParse(string url, bool threadFlg)
            : base(url, threadFlg)
		{

		}
	}
}
