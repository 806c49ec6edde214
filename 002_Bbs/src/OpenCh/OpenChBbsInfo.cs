using System;

namespace Bbs.OpenCh
{
    /// <summary>
    /// <br/>
    /// http://(.*)\.open2ch\.net/(\w+)/ に対応したBBSのスレッド情報を格納するクラス。
    /// </summary>
    public class OpenChBbsInfo : IBbsInfo
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public int ThreadMax { get; set; }
        public int CurrentNo { get; set; }
        public DateTime LastModified { get; set; }
        public long Range { get; set; }

        public OpenChBbsInfo(IBbsUrlParse urlParse)
        {
            Url = urlParse.Url;
            // The title comes from the cache and may be missing until a listing or fetch stores
            // it.
            Title = Cache.GetTitle(urlParse.Url);

            // Fixed at 1000 replies per thread.
            ThreadMax = 1000;
            CurrentNo = 0;
            LastModified = DateTime.MinValue;
            Range = 0;
        }
    }
}
