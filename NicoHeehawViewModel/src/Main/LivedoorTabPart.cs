/*
 * Shows boards from history, taken from History.GetLivedoorYYBoardList, as a list under a fixed
 * title with no close button. Selecting the tab reloads it. Refresh runs on a worker, maps each
 * entry's No, Title and Url into a BbsThreadItem and publishes the result. On error, it clears the
 * list and adds an error marker to the title.
 */
using System;
using System.Linq;
using NicoHeehaw.Framework;
using System.Windows;
using System.Threading;
using NicoHeehaw.Framework.Manager;
using Bbs.OpenCh;
using System.Windows.Media;
using Bbs;

namespace NicoHeehaw.ViewModel.Main
{
    public class LivedoorTabPart : TabPart
    {
        public LivedoorTabPart()
        {
            this.Title = "したらば＆YY";
            this.Enabled = true;
            this.Selected = false;
            this.ForeColor = new SolidColorBrush(Colors.Black);
            this.CloseVisible = Visibility.Hidden;
        }

        /// <summary>
        /// Refresh sets Selected to true again, but the setter ignores an unchanged value, so this
        /// does not loop back into Select.
        /// </summary>
        public override void Select()
        {
            //更新
            Refresh();
        }

        public override void UnSelect()
        {
        }

        public override void Refresh()
        {
            Extensions.ThreadPool(this, (_) =>
            {
                try
                {
                    this.Selected = true;
                    this.ItemSource = null;

                    // Only GetLivedoorYYBoardList runs here. The LINQ Select is deferred, so each
                    // BbsThreadItem is created when ItemSource is enumerated, and every
                    // enumeration creates new ones.
                    var itemSource2 = SettingManager.History.GetLivedoorYYBoardList()
                        .Select(x => new BbsThreadItem()
                        {
                            No = x.No,
                            Text = x.Title,
                            Url = x.Url
                        });

                    this.ItemSource = itemSource2;
                    this.Title = "したらば＆YY";
                }
                catch (Exception e)
                {
                    this.Title = "したらば＆YY(エラー)";
                    this.ItemSource = null;
                }
            });
        }
    }
}
