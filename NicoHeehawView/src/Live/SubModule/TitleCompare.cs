/*
 * Marks a title with seven keyword flags found by substring search, so two titles count as the
 * same series only when every flag matches. A null title is treated as empty.
 */
using System;

namespace NicoHeehaw.View.Live.SubModule {
	internal class TitleCompare {
		public String Text { get; set; }
		public Boolean マターリ { get; set; }
		public Boolean 超マターリ { get; set; }
		public Boolean 酒 { get; set; }
		public Boolean コマンドー { get; set; }
		public Boolean プライム { get; set; }
		public Boolean シネマ { get; set; }
		public Boolean ライブ { get; set; }

		public TitleCompare(String str) {
			if (str == null) str = "";
			マターリ = str.Contains("ﾏﾀｰﾘ") || str.Contains("マターリ") || str.Contains("またーり");
			// Any title containing 超マターリ also contains マターリ, so both flags are set for it.
			超マターリ = str.Contains("超マターリ") || str.Contains("超またーり");
			酒 = str.Contains("sake") || str.Contains("酒");
			コマンドー = str.Contains("コマンド");
			プライム = str.Contains("プライム");
			シネマ = str.Contains("シネマ");
			ライブ = str.Contains("ライブ");
			Text = str;
		}

		public Boolean Compare(String hikakuStr) {
			var tc = new TitleCompare(hikakuStr);
			// Text is not compared; only the seven flags decide.
			return マターリ == tc.マターリ && 超マターリ == tc.超マターリ && 酒 == tc.酒 && コマンドー == tc.コマンドー && プライム == tc.プライム && シネマ == tc.シネマ && ライブ == tc.ライブ;
		}
	}
}
