/*
 * Reads the 2ch.sc board menu page and turns each board link into a BbsThreadItem, passing both
 * the info and the list through Cache.AutoCache under fixed keys. Each board's name is stored as
 * its cached title, which ScBoard.GetInfo later reads through FindTitle.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Bbs.Net;

namespace Bbs.Sc
{


    public static class ScRoot
    {
        public static IBbsInfo GetInfo()
        {
            return Cache.AutoCache<ScBbsInfo>("ScRoot", "GetInfo", () =>
            {
                // Only the Url of this parse is used, as the address GetList downloads.
                var parse = new ScUrlParse("http://menu.2ch.sc/bbsmenu.html", true);
                return new ScBbsInfo(parse) { Title = "2ch.sc" };
            });
        }

        public static List<BbsThreadItem> GetList()
        {
            return Cache.AutoCache<List<BbsThreadItem>>("ScRoot", "", () =>
            {
                var info = GetInfo();

                var webUrl = info.Url;
                var res = BbsNet.GetBbs(webUrl, System.Text.Encoding.GetEncoding("SJIS"));

                var data = res.ContentData;

                var items2 = new List<BbsThreadItem>();

                var rows = data.Split('\n');
                for (var rowNo = 0; rowNo < rows.Length; rowNo++)
                {
                    var line = rows[rowNo];
                    if (line.NoneValue()) continue;
                    var match = line.Match(@"^<A HREF=(http://.*?\.2ch\.sc/\w+?/)>(.*?)</A><br>");

                    if (!match.Success) continue;

                    var item = new BbsThreadItem();
                    item.No = items2.Count + 1;
                    item.Text = match.Groups[2].Value;
                    item.Url = match.Groups[1].Value;
                    item.Count = 0;
                    item.Ikioi = 0;
                    items2.Add(item);

                    Cache.SetTitle(item.Url, item.Text);
                }
                return items2;
            });
        }

        public static string FindTitle(string url)
        {
            return Cache.GetTitle(url);
        }
    }
}
