using System;

namespace Bbs.YY
{
	using Bbs.Ch;
	using Bbs.Net;

	/// <summary>
	/// スレッドを取得する
	/// </summary>
	public class YYThread : ChThread
	{
		/// <summary>
		/// 掲示板タイプ
		/// </summary>
		public new BbsType Type
		{
			get
			{
				return BbsType.YY;
			}
		}

		/// <summary>
		/// スレッドが建っているURL
		/// </summary>
		/// <param name="url"></param>
        public YYThread(string url)
            : base(url)
		{
			// Replaces the base parser so that yy host patterns are used.
			_urlParse = new YYUrlParse(url, true);
		}
	}
}
