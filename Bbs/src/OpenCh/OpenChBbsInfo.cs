/*
 * Reuses ScBbsInfo unchanged for open2ch thread info; the constructor only passes the parse result
 * on.
 */
namespace Bbs.OpenCh
{
    using Bbs.Sc;

    /// <summary>
    /// <br/>
    /// http://(.*)\.open2ch\.net/(\w+)/ に対応したBBSのスレッド情報を格納するクラス。
    /// </summary>
    public class OpenChBbsInfo : ScBbsInfo
    {
        public OpenChBbsInfo(IBbsUrlParse urlParse)
            : base(urlParse)
        {
        }
    }
}
