/*
 * Code-behind whose only work is to forward button clicks to the tab's top view model.
 */
using System.Windows;
using System.Windows.Controls;
using NicoHeehaw.ViewModel;
using NicoHeehaw.ViewModel.Main;

namespace NicoHeehaw.View.Main {
	/// <summary>
	/// ボタンのTagのURLとToolTipのタイトルでtopvm.UrlOpenを呼び出す
	/// </summary>
	public partial class LivedoorView : UserControl {
		/// <summary>
		/// LivedoorViewを初期化する
		/// </summary>
		public LivedoorView() {
			InitializeComponent();
		}

		private void Show_Click(object sender, RoutedEventArgs e) {
			var tp = this.DataContext as TabPart;
			MainViewModel topvm = tp.TopViewModel;
			var cnt = sender as Control;
			// Uses as casts, so a Tag or ToolTip that is not a string reaches UrlOpen as null.
			topvm.UrlOpen(cnt.Tag as string, cnt.ToolTip as string);
		}
	}
}
