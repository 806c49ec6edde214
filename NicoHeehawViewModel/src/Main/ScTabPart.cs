/*
 * Lists 2ch.sc boards from ScRoot and fills in each board's busiest new thread. Refresh aborts any
 * running reload on reloadTPEx before starting a new one. The worker filters the list by
 * FilterText and sorts boards already in history first. It publishes with placeholders, pauses a
 * second, fetches each board's new threads, then publishes again. When AdThreadIgnore is on,
 * thread text that tops three or more boards under distinct URLs is NG-listed. Deselecting the tab
 * aborts the reload. FilterText is written to the ChFilter setting on change and reloaded on each
 * SettingUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NicoHeehaw.Framework;
using System.Windows;
using System.Threading;
using NicoHeehaw.Framework.Manager;
using Bbs.OpenCh;
using System.Windows.Media;
using Bbs;
using NicoHeehaw.Framework.Utility;
using Bbs.Sc;
using System.Windows.Controls;
using System.Windows.Input;

namespace NicoHeehaw.ViewModel.Main
{
    /// <summary>
    /// 2ch.scタブのViewModelクラス
    /// </summary>
    public class ScTabPart : TabPart
    {
        /// <summary>
        /// AbortAndWait before each Execute keeps at most one reload running. The worker polls
        /// IsAborting between steps and returns early when it is set.
        /// </summary>
        ThreadPoolEx reloadTPEx = new ThreadPoolEx();

        string _filtertext;

        /// <summary>
        ///  フィルタに用いる文字列
        /// </summary>
        public string FilterText
        {
            get { return _filtertext; }
            set
            {
                if (this._filtertext == value) return;
                _filtertext = value;
                this.OnPropertyChanged("FilterText");
            }
        }

        public ScTabPart()
        {
            this.Title = "2ch.sc";
            this.Enabled = true;
            this.Selected = false;
            this.ForeColor = new SolidColorBrush(Colors.Black);
            this.CloseVisible = Visibility.Hidden;
            // Set before the PropertyChanged handler below exists, so the stored filter is not
            // written back on load.
            this.FilterText = SettingManager.NicoHeehaw.Main.ChFilter;

            this.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "FilterText")
                {
                    SettingManager.NicoHeehaw.Main.ChFilter = this.FilterText;
                }
            };

            // On a settings reload the filter is read again. The setter skips an unchanged value,
            // and a changed one is written back as the same value.
            SettingManager.SettingUpdate += this.SettingManager_SettingUpdate;
        }

        private void SettingManager_SettingUpdate(object sender, EventArgs e)
        {
            this.FilterText = SettingManager.NicoHeehaw.Main.ChFilter;
        }

        public override void Select()
        {
            //何もしない
        }

        public override void UnSelect()
        {
            //更新を停止
            ReloadStop();
        }

        public override void Refresh()
        {
            this.ReloadStart();
        }

        private void ReloadStart()
        {
            // Blocks until the earlier worker stops, so two reloads never write ItemSource
            // together.
            reloadTPEx.AbortAndWait();
            reloadTPEx.Execute((_) =>
            {
                try
                {
                    Thread.Sleep(10);
                    this.Selected = true;
                    this.Title = "2ch.sc(読み込み中)";
                    this.ItemSource = null;

                    if (true == reloadTPEx.IsAborting) return;
                    // Copied into a List so it can be filtered, sorted and have each item's Tag
                    // and Ikioi changed in place.
                    var _itemsource = ScRoot.GetList().ToList();
                    _itemsource = FilterList(_itemsource);
                    // Boards whose Url is in history come first, and the order within each group
                    // is kept.
                    _itemsource = this.DefaultSort(_itemsource);

                    foreach (var item in _itemsource)
                    {
                        // Placeholder values shown until each board's busiest new thread is
                        // fetched.
                        item.Tag = "－";
                        item.Ikioi = 0;
                    }

                    this.Title = "2ch.sc";
                    // Published before the per-board requests so the boards appear without waiting
                    // for them.
                    this.ItemSource = _itemsource;

                    Thread.Sleep(1000);
                    if (true == reloadTPEx.IsAborting) return;

                    var analyze = new Dictionary<string, string>();

                    //最新レスを取得表示
                    foreach (var item in _itemsource)
                    {
                        try
                        {
                            if (true == reloadTPEx.IsAborting) return;
                            // A BbsException only marks this board as failed. Any other exception
                            // ends the loop and reaches the outer catch.
                            using (var bbs = BbsManager.Create(item.Url))
                            {
                                // Takes the new thread with the highest Ikioi that is not on the NG
                                // list, or null when there is none.
                                var topThread = bbs.GetNewList().Cast<BbsThreadItem>()
                                    .Where(x => false == SettingManager.History.NGContains(x.Url))
                                    .OrderByDescending(x => x.Ikioi).FirstOrDefault();
                                if (topThread != null)
                                {
                                    item.Tag = topThread.Text;
                                    item.Ikioi = topThread.Ikioi;

                                    // Keyed by thread Url, so the same thread seen through two items
                                    // counts once.
                                    if (false == analyze.ContainsKey(topThread.Url))
                                    {
                                        analyze.Add(topThread.Url, topThread.Text);
                                    }
                                }
                            }
                        }
                        catch (BbsException)
                        {
                            item.Tag = "エラー";
                            item.Ikioi = 0;
                        }
                    }

                    //ブログ系統を検出
                    if (SettingManager.NicoHeehaw.AdThreadIgnore && 0 < analyze.Count)
                    {
                        // Groups distinct thread URLs by thread text and takes the biggest group.
                        // For example, if three boards have different thread URLs all titled "X",
                        // that group has three entries and all three are NG-added with a date
                        // three days ahead. Ties go to the first group encountered.
                        var check = analyze.GroupBy(x => x.Value).OrderByDescending(x => x.Count()).FirstOrDefault();
                        // Fewer than three distinct URLs sharing one text never triggers
                        // NG-listing.
                        if (check.Count() >= 3)
                        {
                            foreach (var ng in check)
                            {
                                SettingManager.History.NGAdd(ng.Key, ng.Value, DateTime.Now.AddDays(3));
                            }
                        }
                    }

                    // A reload that was aborted publishes nothing more.
                    if (false == reloadTPEx.IsAborting)
                    {
                        this.Title = "2ch.sc";
                        this.ItemSource = _itemsource;
                    }
                }
                catch (Exception e)
                {
                    this.Title = "2ch.sc(エラー)";
                    this.ItemSource = null;
                }
            });
        }

        private void ReloadStop()
        {
            reloadTPEx.AbortAndWait();
        }

        /// <summary>
        /// Returns the items whose Text or Url contains at least one term, matched
        /// case-sensitively. If FilterText is null or empty, the same list comes back unchanged.
        /// For example, "板 sc" keeps an item whose Url contains "sc".
        /// </summary>
        private List<BbsThreadItem> FilterList(List<BbsThreadItem> items)
        {
            var filter = this.FilterText;
            if (filter.HasNone()) return items;

            // Splits on ASCII and full-width spaces. Empty terms from consecutive spaces are
            // dropped, since they would match every item.
            var filters = filter.Split(new char[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
            Func<string, bool> isFilters = (str) =>
            {
                foreach(var fil in filters)
                {
                    if (str.Contains(fil)) return true;
                }
                return false;
            };
            
            return items.Where(x => isFilters(x.Text) || isFilters(x.Url)).ToList();
        }
    }
}
