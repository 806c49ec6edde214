/*
 * Holds the application settings, history and cookies as static properties. Each is loaded from
 * its XML file with DataContractSerializer. Start must run before these properties or the Bbs
 * cookie and token values are used. Start loads all three files and may reset them. It then copies
 * the cookies and tokens into Bbs. Quit copies those values back from Bbs and writes all three
 * files. Quit depends on Start having set the properties, because it dereferences them.
 */
using System;
using System.Windows;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using NicoHeehaw.Framework.Manager.Setting;

namespace NicoHeehaw.Framework.Manager {
	public static class SettingManager {
		public const string NicoHeehawXmlPath = "NicoHeehaw.xml";
		public const string HistoryXmlPath = "History.xml";
		public const string CookieXmlPath = "Cookie.xml";
		/// <summary>
		/// This is the private backing event. OnSettingUpdate raises it for every handler attached
		/// through SettingUpdate.
		/// </summary>
		private static event EventHandler _settingUpdate;
		public static event EventHandler SettingUpdate {
			add {
				_settingUpdate += value;
			}
			remove {
				_settingUpdate -= value;
			}
		}
		public static void OnSettingUpdate(object sender, EventArgs e) {
			if (_settingUpdate != null) _settingUpdate(sender, e);
		}
		public static History History { get; set; }
		public static NicoHeehawSet NicoHeehaw { get; set; }
		public static TVInfo TVInfo { get; set; }
		public static Cookies Cookies { get; set; }

		public static void Start() {
			// File existence is checked before loading, to tell a first run from an existing file.
			// An existing file that loads with XmlReseted false causes all three files to be
			// deleted and reloaded as defaults. With no file, the defaults are marked as already
			// reset.
			var exist = File.Exists(NicoHeehawXmlPath);

			NicoHeehaw = Deserialize<NicoHeehawSet>(NicoHeehawXmlPath);
			History = Deserialize<History>(HistoryXmlPath);
			Cookies = Deserialize<Cookies>(CookieXmlPath);

			if (exist) {
				if (!NicoHeehaw.XmlReseted) {
					if (File.Exists(NicoHeehawXmlPath)) File.Delete(NicoHeehawXmlPath);
					if (File.Exists(HistoryXmlPath)) File.Delete(HistoryXmlPath);
					if (File.Exists(CookieXmlPath)) File.Delete(CookieXmlPath);
					NicoHeehaw = Deserialize<NicoHeehawSet>(NicoHeehawXmlPath);
					History = Deserialize<History>(HistoryXmlPath);
					Cookies = Deserialize<Cookies>(CookieXmlPath);
					NicoHeehaw.XmlReseted = true;
					MessageBox.Show("設定ファイル不一致エラーが発生する可能性があるため\r\n設定ファイル(.xml)がリセットされました。");
				}
			}
			else { NicoHeehaw.XmlReseted = true; }

            // Bbs reads these values only after this copy.
            Bbs.Cookies.Items = Cookies.Items;
            Bbs.Const.twitterAccessToken = NicoHeehaw.TwitterAccessToken;
            Bbs.Const.twitterAccessSecret = NicoHeehaw.TwitterAccessSecret;
		}

		public static void Quit() {
            NicoHeehaw.TwitterAccessToken = Bbs.Const.twitterAccessToken;
            NicoHeehaw.TwitterAccessSecret = Bbs.Const.twitterAccessSecret;

            // History goes through RirekiClear before it is saved.
            History.RirekiClear();

			// This reverses the copy made in Start, so changes made through Bbs during the run are
			// saved.
			Cookies.Items = Bbs.Cookies.Items;
			Serialize<Cookies>(CookieXmlPath, Cookies);
			Serialize<History>(HistoryXmlPath, History);
			Serialize<NicoHeehawSet>(NicoHeehawXmlPath, NicoHeehaw);
		}
		/// <summary>
		/// The existing file is deleted first. If writing then fails, the old file is already gone
		/// (at most an empty or partial file is left), and the next Start falls back to defaults.
		/// </summary>
		private static void Serialize<T>(string path, object obj) {
			File.Delete(path);
			using (var sw = new StreamWriter(path))
			using (var xw = XmlWriter.Create(sw))
			{
				DataContractSerializer serializer = new DataContractSerializer((typeof(T)));

				serializer.WriteObject(xw, obj);
			}
		}
		/// <summary>
		/// A missing file, or any exception while reading, yields new T(), so bad XML falls back to
		/// defaults without notice.
		/// </summary>
		private static T Deserialize<T>(string path) where T : new() {
			if (File.Exists(path)) {
				try {
					using (var sr = new StreamReader(path))
					using (var xr = XmlReader.Create(sr)) {
						var s = new DataContractSerializer(typeof(T));
						return (T)s.ReadObject(xr);
					}
				}
				catch {
					return new T();
				}
			}
			else {
				return new T();
			}
		}
	}
}
