/*
 * Opens a clicked entry by passing the control's Tag as the URL to UrlOpen on the tab's top view
 * model, with an empty title.
 */
using System.Windows;
using System.Windows.Controls;
using NicoHeehaw.ViewModel;
using NicoHeehaw.ViewModel.Main;

namespace NicoHeehaw.View.Main {
	public partial class ChView : UserControl {
		public ChView() {
			InitializeComponent();
		}

		private void Show_Click(object sender, RoutedEventArgs e) {
			var tp = this.DataContext as TabPart;
			MainViewModel topvm = tp.TopViewModel;
			var cnt = sender as Control;
			topvm.UrlOpen(cnt.Tag as string, "");
		}
	}
}
