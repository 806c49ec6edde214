using System.Windows.Controls;

namespace NicoHeehaw.View.Main {
	/// <summary>
	/// YYView
	/// </summary>
	public partial class YYView : UserControl {
		/// <summary>
		/// YYViewを初期化する
		/// </summary>
		public YYView() {
			// No handlers; this view relies on its XAML alone.
			InitializeComponent();
		}
	}
}
