/*
 * Shows the thread list of a single board chosen by URL. Refresh(url) stores the URL, then loads
 * the board on a thread-pool worker through Extensions.ThreadPool. The worker marks the tab
 * selected, shows a loading title and clears ItemSource. It then gets a board object from
 * BbsManager, reads its info and thread list, records the board in history, and publishes the
 * board title and items. Any failure leaves ItemSource null and puts an error marker in the title.
 * Refresh() with no argument reloads the stored Url.
 */
using System;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using Bbs;
using System.Threading;
using System.Windows.Media;

namespace NicoHeehaw.ViewModel.Main
{
    /// <summary>
    /// 板ページのTabPartクラス
    /// </summary>
    public class BoardTabPart : TabPart
    {
        string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                if (this._url == value) return;
                _url = value;
                this.OnPropertyChanged("Url");
            }
        }

        public BoardTabPart()
        {
            // Placeholder title until the first load starts.
            this.Title = "(なし)";
            this.Enabled = true;
            this.Selected = false;
            this.ForeColor = new SolidColorBrush(Colors.Blue);
        }

        public override void Select()
        {
        }

        public override void UnSelect()
        {
            //今の所何もしない
        }

        public override void Refresh()
        {
            // Does nothing until a Url has been stored by an earlier Refresh(url).
            if (_url.HasValue())
                Refresh(this.Url);
        }

        public override void Refresh(string url)
        {
            if (url.HasNone()) return;

            // Stored first because the worker reads this.Url, not the parameter.
            this.Url = url;
            url = null;
            //板情報を表示する
            Extensions.ThreadPool(this, (_) =>
            {
                string title = "";
                try
                {
                    Thread.Sleep(10);
                    // Selected is set on the worker, so the base class's Selected handler calls
                    // Select on a further worker; Select is empty here.
                    this.Selected = true;
                    this.Title = "読み込み中";
                    this.ItemSource = null;

                    using (var bbs = BbsManager.Create(this.Url))
                    {
                        // A null board object becomes an exception so the catch below shows the
                        // error title.
                        if (bbs == null) throw new Exception();
                        var info = bbs.GetInfo();
                        var items = bbs.GetList();
                        // The date passed is seven days after the current time.
                        SettingManager.History.Add(info.Url, info.Title, DateTime.Now.AddDays(7));
                        // The local copy lets the catch keep the board name when a later step
                        // fails.
                        title = this.Title = info.Title;
                        this.ItemSource = items;
                    }
                }
                catch (Exception e)
                {
                    this.Title = title.HasValue() ? "{0}(エラー)".Fmt(title) : "エラー";
                    this.ItemSource = null;
                }
            });
        }
    }
}
