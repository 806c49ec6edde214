/*
 * Appends debug text to error.txt in the working directory. Each write is preceded by a timestamp
 * line. The exception overload writes the message and stack trace of the exception and of each
 * inner exception in turn.
 */
using System;
using System.IO;
using Bbs;

namespace NicoHeehaw.Framework {
	public static class Log {
		public static void Debug(string str) {
			Output(str);
		}
		public static void Debug(BbsResItem res) {
			Output("Url:{0}\nNo:{1}\nText:{2}\n".Fmt(res.Url, res.No, res.Text));
		}
		public static void Debug(System.Exception ex) {
			var tmp = ex;
			var i = 0;
			while (tmp != null) {
				var str = "【メッセージ】\n{0}\n【スタック】\n{1}\n";
				str = string.Format(str, tmp.Message, tmp.StackTrace);
				// Inner exceptions are marked by depth, so for depth 1 every line starts with "1>
				// ".
				if (i != 0) {
					str = str.Replace("\n", "\n{0}> ".Fmt(i));
					str = "{0}> ".Fmt(i) + str;
				}
				Output(str);

				tmp = tmp.InnerException;
				i++;
			}
		}
		private static void Output(string str) {
			using (var sw = new StreamWriter("error.txt", true)) {
				sw.WriteLine(DateTime.Now.ToString());
				sw.Write(str);
			}
		}
	}
}
