/*
 * Reuses the inherited board info unchanged for this board type and passes the parsed URL to the
 * base constructor.
 */
namespace Bbs.YY
{
	using Bbs.Ch;

	public class YYBbsInfo : ChBbsInfo
	{
        public YYBbsInfo(IBbsUrlParse p)
            : base(p)
		{
		}
	}
}
