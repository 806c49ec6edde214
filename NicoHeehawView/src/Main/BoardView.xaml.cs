/*
 * Opens the board item behind a clicked control: the control's Tag carries an IBbsItem, whose Url
 * and Text go to UrlOpen on the tab's top view model.
 */
using System.Windows;
using System.Windows.Controls;
using NicoHeehaw.ViewModel;
using NicoHeehaw.ViewModel.Main;

namespace NicoHeehaw.View.Main {
	public partial class BoardView : UserControl {
		public BoardView() {
			InitializeComponent();
		}

		private void Show_Click(object sender, RoutedEventArgs e) {
			var tp = this.DataContext as TabPart;
			MainViewModel topvm = tp.TopViewModel;
			var cnt = sender as Control;
			var item = cnt.Tag as Bbs.IBbsItem;
			topvm.UrlOpen(item.Url, item.Text);
		}
	}
}
