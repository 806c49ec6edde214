/*
 * Finds successor threads from the watched thread's board. It keeps threads below the board's
 * ThreadMax post count whose title start lies within half its length in edit distance of the given
 * title and whose TitleCompare flags match. It returns the URLs of the busiest LiveThreadMax of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bbs;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;

namespace NicoHeehaw.View.Live.SubModule {
	/// <summary>
	/// 次スレ移動の標準クラス
	/// </summary>
	internal class LiveThreadChangeDT : LiveThreadChange {
		public new List<String> Start(String url, String title) {
			var murl = BbsManager.ThreadToBoardUrl(url);
			// No board URL gives an empty list, which LiveModule.ruiji counts as a miss.
			if (String.IsNullOrEmpty(murl)) return new List<String>();
			using (IBbs bbs = BbsManager.Create(murl)) {
				var boardInfo = bbs.GetInfo();
				List<BbsThreadItem> lsti = bbs.GetNewList().Cast<BbsThreadItem>().Where(x => x.Count < boardInfo.ThreadMax).ToList();
				//編集距離の判定結果をTagに入れる
				lsti.ForEach(x => {
					//０行目同士の半分以下しか違わないのが条件
					//全角半角の違いを除去するため全角を指定して０行目を比較する
					String xx = title.To全角();
					String yy = x.Text.To全角();
					//長さが違うとエラー処理が難しくなるので同じ長さにしておく（スレタイは１行で30*2バイト越えてるのでそれ以下の長さで比較しても問題はない
					var len = Math.Min(xx.Length, yy.Length);   //短い方に合わせる
					xx = xx.Substring(0, len);
					yy = yy.Substring(0, len);
					// For example, comparing 20 characters allows a distance of up to 10; a
					// distance of 11 sets Tag to false.
					var maxLd = xx.Length / 2;  //0.5より大きな距離の物は除去
					var ld = Distance.LD(xx, yy);
					x.Tag = ld <= maxLd ? true :
						 false;
				});

				TitleCompare tc = new TitleCompare(title);
				// Also drops candidates whose keyword flags differ from the current title's, even
				// when the edit distance passed.
				lsti = lsti.Where(x => tc.Compare(x.Text)).ToList();

				//勢い順に並べて上限件数だけ取る
				return lsti.Where(x => (Boolean)x.Tag).OrderByDescending(x => x.Ikioi).Take(SettingManager.NicoHeehaw.LiveThreadMax).Select(x => x.Url).ToList();
			}
		}
	}
}
