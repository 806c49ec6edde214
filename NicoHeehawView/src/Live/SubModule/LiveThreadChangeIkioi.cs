/*
 * Picks the single busiest thread on the watched thread's board among those below the board's
 * ThreadMax post count, and returns its URL as a one-item list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bbs;
using NicoHeehaw.Framework.Manager;


namespace NicoHeehaw.View.Live.SubModule {
	/// <summary>
	/// 勢いが最大のスレに移動するクラス
	/// </summary>
	internal class LiveThreadChangeIkioi : LiveThreadChange {
		public new List<String> Start(String url, String title) {
			var murl = BbsManager.ThreadToBoardUrl(url);
			using (IBbs bbs = BbsManager.Create(murl)) {
				var boardInfo = bbs.GetInfo();
				//ThreadMax未満だけ取り出す
				List<BbsThreadItem> lsti = bbs.GetNewList().Cast<BbsThreadItem>().Where(x => x.Count < boardInfo.ThreadMax).ToList();
				lsti = lsti.OrderByDescending(x => x.Ikioi).ToList();
				BbsThreadItem mostActive = lsti.FirstOrDefault();
				// A board with no qualifying threads gives an empty list.
				if (mostActive == null) return new List<String>();
				return new List<String> { mostActive.Url };
			}

		}
	}
}
