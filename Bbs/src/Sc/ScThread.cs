/*
 * Reads and posts to a thread on an SJIS dat-based board. GetNewList fetches the dat URL through
 * GetThread, which asks BbsNet for the data after info.Range since info.LastModified, and splits
 * each line on "<>" into name, mail, date, text and, on the first post, the title. The ScBbsInfo
 * from GetInfo is shared state: CurrentNo numbers the posts and Range grows by each fetched
 * length, so GetList resets them before a full read. Kakikomi posts a form, answers a confirmation
 * page by re-posting its inputs, and turns error pages into BbsKakikoException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using Bbs.Net;

using VelmeMex;

namespace Bbs.Sc
{
	public class ScThread : IBbs
	{
		/// <summary>
		/// スレッドへのURL
		/// </summary>
		public string Url
		{
			get
			{
				return _urlParse.GetThreadUrl();
			}
		}

		/// <summary>
		/// 掲示板への URL解析完了したか
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _urlParse.IsEnabled;
			}
		}

		/// <summary>
		/// 掲示板タイプ
		/// </summary>
		public BbsType Type
		{
			get
			{
				return BbsType.Ch;
			}
		}

		/// <summary>
		/// 取得モード
		/// </summary>
		public BbsModeType ModeType
		{
			get
			{
				return BbsModeType.Thread;
			}
		}


		public bool IsKakikomi
		{
			get
			{
				return _urlParse.IsEnabled;
			}
		}

		/// <summary>
		/// URL解析結果
		/// </summary>
		protected ScUrlParse _urlParse;
		private ScBbsInfo _info;
		private ScBbsInfo InfoInternal
		{
			get
			{
				return _info;
			}
			set
			{
				_info = value;
			}
		}



        public ScThread(string url) 
		{
            // SoraChannnelのURL解析
			_urlParse = new ScUrlParse(url, true);
		}

		public void Dispose()
		{
		}
		/// <summary>
		/// 掲示板情報取得
		/// </summary>
		/// <returns></returns>
		public IBbsInfo GetInfo()
		{
			// Created once and reused, so CurrentNo, LastModified and Range carry over between
			// GetNewList calls.
			if (InfoInternal == null) {
				InfoInternal = new ScBbsInfo(_urlParse);
			}
			return InfoInternal;
		}

		/// <summary>
		/// スレッドを一括取得する
		/// </summary>
		/// <returns></returns>
		public List<IBbsItem> GetList()
		{
			ScBbsInfo info = GetInfo() as ScBbsInfo;
			// Zeroing these makes the next fetch request the whole dat from the start, so post
			// numbers restart at 1.
			info.CurrentNo = 0;
			info.LastModified = DateTime.MinValue;
			info.Range = 0;

			return GetNewList();
		}

		/// <summary>
		/// 差分のみ取得する
		/// </summary>
		/// <returns></returns>
		public List<IBbsItem> GetNewList()
		{
			ScBbsInfo info = GetInfo() as ScBbsInfo;
			
			string url = _urlParse.GetThreadDatUrl();
			BbsResponse res;
			res = GetThread(url);
			string data = res.ContentData;

            // This title marks the server's overload page rather than dat content, so it is
            // reported as its own exception and the saved state stays as it was.
            if (data.Contains("<title>もうずっと人大杉</title>"))
            {
                throw new BbsAboneException();
            }

			info.LastModified = res.LastModified;
			// Range advances by ContentLength, so the next call asks only for what follows; e.g.
			// Range 1200 plus a 300-length response gives 1500.
			info.Range += res.ContentLength;

			List<IBbsItem> list = new List<IBbsItem>();
			foreach (string ddata in data.Split('\n'))
			{
				if (ddata.NoneValue())
					continue;	// 空行はスキップする

				// <> 区切りを分解
				string[] cols = ddata.Split(new string[]{"<>"},StringSplitOptions.None);

				BbsResItem dat = new BbsResItem();

				// Incremented per non-empty line, so numbering continues from the last post of the
				// previous call.
				info.CurrentNo++;
				dat.Url = _urlParse.GetThreadUrl();
				dat.No = info.CurrentNo;
				dat.Name = (0 < cols.Length) ? cols[0] : "";
				dat.Mail = (1 < cols.Length) ? cols[1] : "";
				dat.Date = (2 < cols.Length) ? cols[2] : "";
				dat.Text = (3 < cols.Length) ? cols[3].ParseTextCh() : "";
				// The ID comes from the date column, e.g. "... ID:abc123" gives "abc123"; it is
				// empty when no ID token is present.
				dat.ID = (2 < cols.Length) ? cols[2].Match(@"ID:(\S+)").Groups[1].Value : "";

				list.Add(dat);

				// Only the first post's fifth column holds the thread title, which is HTML-decoded
				// and cached under info.Url.
				if (dat.No == 1) {
					info.Title = (4 < cols.Length) ? cols[4].HtmlDecode() : "";
					Cache.SetTitle(info.Url, info.Title);
				}
				
			}
			return list;
		}

		/// <summary>
		/// BbsNet.GetChThreadに機能を依存
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>

		private BbsResponse GetThread(string url)
		{
			ScBbsInfo info = GetInfo() as ScBbsInfo;

			BbsResponse res = BbsNet.GetChThread(
				url,
				Encoding.GetEncoding("SJIS"),
				info.LastModified, info.Range);
			
			// A ContentLength of -1 is how a failed fetch shows up here.
			if (res.ContentLength != -1) {
				// 取得に成功した
				return res;
			}
			// 取得に失敗した
		
			 // 取得に3回失敗したら、通信エラーとして例外発生させる
			for (int i = 0; i < 3; i++) {
				try
				{
					// 1回呼び出して、取得ができなかったら取得位置をリセットして再取得
					// リセットして取得に成功したら、レス数をCurrentNoに入れデータを空にして戻す（ダブりなし）
					info.LastModified = DateTime.MinValue;
					info.Range = 0;

					BbsResponse res2 = BbsNet.GetChThread(
						url,
						Encoding.GetEncoding("SJIS"),
						info.LastModified, info.Range);

					if (res2.ContentLength != -1) {
						// After a reset fetch, CurrentNo is set to the number of lines minus the
						// trailing empty one, and the data is emptied, so this call adds no posts.
						// GetNewList then adds the whole length to the range, so later calls read only new posts.
						info.CurrentNo = res2.ContentData.Split('\n').Count() - 1;

						info.LastModified = DateTime.MinValue;
						info.Range = 0;
						res2.ContentData = "";
						return res2;
					}
					
				}
				catch (BbsException){}
			}

			// 取得に失敗した場合
			throw new BbsException();
		}

		/// <summary>
		/// 書き込み
		/// </summary>
		/// <param name="name"></param>
		/// <param name="mail"></param>
		/// <param name="text"></param>
		public void Kakikomi(string name, string mail, string text)
		{
			
			// そらは、_chanを除いてSJISなのでエンコードをsjis
			Encoding enc = Encoding.GetEncoding("sjis");

			// 書き込みURLはbbs.cgi
			string url = _urlParse.GetKakikoUrl();
			// Referer URLはスレッドになる
			string referer = _urlParse.GetThreadUrl();

			string bbs = _urlParse.Board;
			string key = _urlParse.Thread;
			string domain = _urlParse.Domain;

			Dictionary<string ,string> post = new Dictionary<string ,string>();

			// Text fields are turned into SJIS bytes and then URL-encoded before reaching
			// BbsNet.Post, while bbs and key are sent as they are.
			post["submit"] = System.Web.HttpUtility.UrlEncode(enc.GetBytes("書き込む"));
			post["FROM"] = System.Web.HttpUtility.UrlEncode(enc.GetBytes(name));
			post["mail"] =  System.Web.HttpUtility.UrlEncode(enc.GetBytes(mail));
			post["MESSAGE"] = System.Web.HttpUtility.UrlEncode(enc.GetBytes(text));
			post["bbs"] = bbs;
			post["key"] = key;
			post["time"] = "1";
			post["yuki"] = "akari";
			
			CookieCollection cookie = new CookieCollection();
			cookie.Add(new Cookie("NAME", "", "/", domain));
			cookie.Add(new Cookie("MAIL", "", "/", domain));
			cookie.Add(new Cookie("suka", "pontan", "/", domain));

			string resHtml = BbsNet.Post(url, referer, post, cookie, enc);

			// 書き込み結果チェック

			// 書き込み前チェック
			if (resHtml.Contains("<title>■ 書き込み確認 ■</title>")) {

				//<br><br><b> </b><br>[ここに書き込みます。よろしいですか？]<br><br></b>
				Match mc = resHtml.Match(@"<br><br><b> </b><br>(.*)<br><br></b>");
				// If the prompt text cannot be found, the post stops here instead of sending an
				// unconfirmed form.
				if (!mc.Success)
					throw new BbsException("書き込み認証解析失敗！");

				string message = mc.Groups[1].Value;
				message = message.HtmlDecode();
				message = message.Replace("<br />", "\r\n");
				message = message.Replace("<br>", "\r\n");

				// The handler's answer decides whether to go on; false ends the call quietly
				// without a second post.
				bool handled = Event.OnBbsKakikoConfirm(message);
				if (!handled) {
					return;
				}

				// The confirmation page's input values are merged into the same post table,
				// replacing keys with the same name, before the second post.
				post = HtmlParser(resHtml, post, enc);
				
				resHtml = BbsNet.Post(url, referer, post, cookie, enc);

				// A second confirmation page means the merged form was not accepted.
				if(resHtml.Contains("<title>■ 書き込み確認 ■</title>"))
				{
					throw new BbsException("書き込み確認に失敗しました");
				}
			}

			// 書き込み結果判定
			if (resHtml.Contains("<title>書きこみました。</title>") ||
				resHtml.Contains("<title>p2 - 書きこみました。</title>"))
			{
				// Either success title ends the call normally.
				return;
			}
			else if (!resHtml.Contains("<title>ＥＲＲＯＲ！</title>"))
			{
				// 不明なエラー
				throw new BbsKakikoException("不明なエラーです2\r\n\r\n" + resHtml);
			}
			else
			{
				// The message is the text after "ＥＲＲＯＲ - " or "ＥＲＲＯＲ：" up to the first <br> or
				// </b>.
				Match mc = Extensions.Match(resHtml, "ＥＲＲＯＲ(?: - |：)(.*?)(?:<br>|</b>)");
				if (!mc.Success)
					throw new BbsKakikoException("不明なエラーです\r\n\r\n" + resHtml);

				string message = mc.Groups[1].Value;

				// Two wait-time formats are tried; e.g. "593 60 sec たたないと…" gives KakikoTime 60,
				// and with no number KakikoTime stays 0.
				Match mc2 = Extensions.Match(message, "593 ([0-9]+) sec.*たたないと.*"); 
				if (!mc2.Success)
					mc2 = Extensions.Match(message, "しばらくたってから投稿してください。\\(([0-9]+) sec\\)");
				
				if (mc2.Success)
				{
					int kakikoTime = int.Parse(mc2.Groups[1].Value);
					throw new BbsKakikoException(message, kakikoTime);
				}

				throw new BbsKakikoException(message);
			}
		}

		/// <summary>
		/// Copies every input element's name and value into postTable, SJIS- and URL-encoding
		/// non-empty values and storing empty ones unencoded; it changes and returns the same
		/// dictionary.
		/// </summary>
		private Dictionary<string, string> HtmlParser(string html, Dictionary<string, string> postTable, Encoding enc)
		{
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(html);
			HtmlNodeList nlist = doc.GetNodesByTagName("input");
			foreach (HtmlNode node in nlist)
			{
				string name = node["name"];
				string value = node["value"];
				if (value.HasValue())
				{
					postTable[name] = System.Web.HttpUtility.UrlEncode(enc.GetBytes(value));
				}
				else
				{
					postTable[name] = value;
				}
			}
			return postTable;
		}
    }
}
