/*
 * Program-list tab with a fixed title and hidden close button. Select and Refresh are overridden
 * as empty, so selecting or refreshing it loads nothing.
 */
using System.Windows.Media;
using System.Windows;

namespace NicoHeehaw.ViewModel.Main
{
    public class TVListTabPart : TabPart
    {
        public TVListTabPart()
        {
            this.Title = "番組表";
            this.Enabled = true;
            this.Selected = false;
            this.ForeColor = new SolidColorBrush(Colors.Black);
            this.CloseVisible = Visibility.Hidden;
        }

        public override void Select()
        {
        }

        public override void Refresh()
        {
        }
    }
}
