/*
 * A two-valued enum. TV王国 is the zero value and so the default of any unset TVType.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace NicoHeehaw.Framework.Manager.Setting {
	public enum TVType {
		TV王国,
		Spinel
	}
}
