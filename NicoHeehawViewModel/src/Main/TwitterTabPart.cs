/*
 * Backs the fixed Twitter tab, which cannot be closed and reloads its item list on a pool thread
 * each time it is selected. The list joins the live Twitter threads with saved history entries
 * that are not among them. Any failure while loading shows an error title and an empty list
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NicoHeehaw.Framework;
using System.Windows;
using System.Threading;
using NicoHeehaw.Framework.Manager;
using Bbs;
using System.Windows.Media;

namespace NicoHeehaw.ViewModel.Main
{
    public class TwitterTabPart : TabPart
    {
        public TwitterTabPart()
        {
            this.Title = "Twitter";
            this.Enabled = true;
            this.Selected = false;
            this.ForeColor = new SolidColorBrush(Colors.Black);
            this.CloseVisible = Visibility.Hidden;
        }

        public override void Select()
        {
            //更新
            Refresh();
        }

        public override void UnSelect()
        {
        }

        /// <summary>
        /// Reloads on every selection; there is no cancellation, so quick reselects can overlap.
        /// </summary>
        public override void Refresh()
        {
            Extensions.ThreadPool(this, (_) =>
            {
                try
                {
                    this.Selected = true;
                    // Cleared first so the view shows no stale items while loading; it also stays
                    // null if loading throws.
                    this.ItemSource = null;

                    var list = Bbs.Twitter.TwitterRoot.GetList();

                    // This query is lazy, and Contains walks the live list again for each history
                    // entry.
                    var itemSource1Str = list.Select(x => x.Url);
                    // Saved history entries not already in the live list are appended after it,
                    // with the Url shown as text.
                    var itemSource2 = SettingManager.History.GetTwitterList().Where(x => !itemSource1Str.Contains(x.Url))
                        .Select(x => new BbsThreadItem() 
                        {
                            No = x.No,
                            Text = x.Url,
                            Url = x.Url
                        });

                    var list2 = new List<BbsThreadItem>();
                    list2.AddRange(list);
                    list2.AddRange(itemSource2);

                    // For example, live URLs A and B with history A and C give A, B, then C, with
                    // C's Url as its text.
                    this.ItemSource = list2;
                    // Clears any earlier error title.
                    this.Title = "Twitter";
                }
                catch (System.Exception e) 
                {
                    this.Title = "Twitter(エラー)";
                    this.ItemSource = null;
                }
            });
        }
    }
}
