/*
 * Computes Levenshtein edit distance with a full (n+1)×(m+1) table in which cell [i,j] holds the
 * distance between the first i characters of s and the first j characters of t; "kitten" against
 * "sitting" gives 3.
 */
using Bbs;
using NicoHeehaw.Framework.Manager;
using System;


namespace NicoHeehaw.View.Live.SubModule {
	public static class Distance {

		private static Int32 Minimum(int a, int b, int c) {
			var result = a;
			if (b < result) result = b;
			if (c < result) result = c;
			return result;
		}

		///ワーグナーとフィッシャーの編集距離
		public static Int32 LD(String s, String t) {
			// 入力が空文字列の場合は、編集距離は相手のサイズに等しい
			Int32 n = s.Length;
			Int32 m = t.Length;
			// Against an empty string every character of the other string must be inserted.
			if (n == 0) return m;
			if (m == 0) return n;

			Int32[,] d = new Int32[n + 1, m + 1];

			// 各インデックスを初期化
			for (Int32 i = 0; i <= n; i++)
				d[i, 0] = i;
			for (Int32 j = 0; j <= m; j++)
				d[0, j] = j;

			// ループ内で使用される文字を文字型にキャストする
			for (Int32 i = 1; i <= n; i++) {
				Char s_i = s[i - 1];
				for (Int32 j = 1; j <= m; j++) {
					Char t_j = t[j - 1];
					var cost = (s_i == t_j) ? 0 : 1;
					d[i, j] = Minimum(
						d[i - 1, j] + 1,        // 削除
						d[i, j - 1] + 1,        // 挿入
						d[i - 1, j - 1] + cost  // 置換
					);
				}
			}
			return d[n, m];
		}
	}
}
