/*
 * Both Start and Quit are static and empty, so calling them has no effect.
 */
using NicoHeehaw.Framework.Manager.Setting;
using NicoHeehaw.Framework.Utility;
using Bbs;
using System.Windows;
using NicoHeehaw.Model.DataModels;
using System.IO.Compression;
using Microsoft.Win32;

namespace NicoHeehaw.Framework.Manager {
	public class TVManager {
		public static void Start() {
		}
		public static void Quit() {
		}
	}
}
