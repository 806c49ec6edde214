/*
 * Holds the reading state for one 2ch.sc URL: it starts at post 0 with no offset and no time, a
 * 1000-post limit, and whatever title the cache has for the URL.
 */
using System;

namespace Bbs.Sc
{
    /// <summary>
    /// <br/>
    /// http://(.*)\.2ch\.sc/(\w+)/ に対応したBBSのスレッド情報を格納するクラス。
    /// </summary>
    public class ScBbsInfo : IBbsInfo
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public int ThreadMax { get; set; }
        public int CurrentNo { get; set; }
        public DateTime LastModified { get; set; }
        public long Range { get; set; }

        public ScBbsInfo(IBbsUrlParse urlParse)
        {
            Url = urlParse.Url;
            Title = Cache.GetTitle(urlParse.Url);

            ThreadMax = 1000;
            CurrentNo = 0;
            LastModified = DateTime.MinValue;
            Range = 0;
        }
    }
}
