/*
 * Reads boards on yy hosts: it puts YYUrlParse in place of the base parser and fills the board
 * title lazily. GetInfo first looks in the title cache by board URL. Only on a miss does it
 * download the board page in SJIS, take the title element's text and cache it.
 */
using System;
using System.Text;

using VelmeMex;

namespace Bbs.YY
{
	using Bbs.Ch;
	using Bbs.Net;

	public class YYBoard : ChBoard
	{
		public BbsType Type
		{
			get
			{
				return BbsType.YY;
			}
		}

        public YYBoard(string url)
            : base(url)
		{
			_urlParse = new YYUrlParse(url, false);
		}

        public override IBbsInfo GetInfo()
        {
            if (___info == null)
			{
                //板名とURLを取得

                ___info = new YYBbsInfo(_urlParse);
                string url = _urlParse.GetBoradUrl();
                ___info.Title = Cache.GetTitle(url);

                if (___info.Title.NoneValue())
                {
                    BbsResponse res = BbsNet.GetBbs(url, Encoding.GetEncoding("SJIS"));
                    string data = res.ContentData;

                    HtmlDocument doc = new HtmlDocument();
                    doc.LoadHtml(data);

                    HtmlNodeList nlist = doc.GetNodesByTagName("title");
                    // If there are several title elements the last one wins; with none, the title
                    // keeps the cache's value and that value is cached.
                    foreach (HtmlNode node in nlist)
                    {
                        ___info.Title = node.InnerText;
                    }

                    Cache.SetTitle(url, ___info.Title);
                }
            }
            return ___info;
        }
	}
}
