/*
 * Feeds posts from a LiveModule into whichever res view display the view model selects, pacing
 * them with a timer. Load computes sizes, subscribes to settings changes, builds the LiveModule
 * from the view's URL and title, creates the timer on レス処理 with 100, and hooks up the callbacks
 * and the res view. It calls live.Load last, so every handler is in place before data arrives. New
 * posts are appended to ResQueue, and thread-list updates refresh the title labels and recompute
 * TickAdd. Each timer call adds TickAdd to the TickTotal credit and hands one queued post to
 * ResView per whole unit.
 */
using System;
using System.Collections.Generic;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Utility;
using NicoHeehaw.Framework.Manager.Setting;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.View.Live;
using NicoHeehaw.View.Niconico.ResView;
using NicoHeehaw.View.Niconico;
using Bbs;

namespace NicoHeehaw.View.Niconico
{
    /// <summary>
    /// モジュール
    /// </summary>
    public class NicoLiveModule : Framework.IModule
    {
        #region フィールド

        private Framework.Utility.TimerExeonce resTimer;

        /// <summary>
        /// プレイヤー
        /// </summary>
        private LiveModule live;
        private IResView ResView;
        private Queue<BbsResItem> ResQueue = new Queue<BbsResItem>();
        /// <summary>
        /// Fractional credit: each whole unit lets レス処理 hand one post to ResView. LiveNewRes also
        /// adds 1 for each accepted batch.
        /// </summary>
        private double TickTotal { get; set; }
        /// <summary>
        /// Credit added on each timer call. LiveThreads recomputes it from the queue length at that
        /// moment, so later queue growth has no effect until the next thread update.
        /// </summary>
        private double TickAdd { get; set; }

        #endregion

        #region プロパティ

        public double ImageWidth { get; set; }

        public double ImageHeight { get; set; }

        /// <summary>
        /// ImageMax divides the view size: for an 800 by 400 view, ImageWidth is 800/4 = 200 and
        /// ImageHeight is 400/4*2 = 200.
        /// </summary>
        public double ImageMax
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// １行の最大サイズ
        /// </summary>
        public int RowMax { get; set; }


        /// <summary>
        /// 画面
        /// </summary>
        public NiconicoView View { get; set; }

        /// <summary>
        /// 設定
        /// </summary>
        public NicoHeehaw.Framework.Manager.Setting.Niconico Setting
        {
            get
            {
                return this.View.Setting;
            }
        }

        /// <summary>
        /// URL
        /// </summary>
        public string Url{
            get { return this.live.Url; }
        }

        public string Debug
        {
            get
            {
                // Reports the queue length, the LiveModule's own Debug text, and TickTotal/TickAdd
                // with at most two decimals.
                return Extensions.Fmt("NicoLive({0})、{1}、{2}/{3}", this.ResQueue.Count, live.Debug, TickTotal.ToString("0.##"), TickAdd.ToString("0.##"));
            }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NicoLiveModule(NiconicoView view)
        {
            this.View = view;
        }
        
        /// <summary>
        /// 処理を追加する
        /// </summary>
        public void Load()
        {
            this.View.SizeChanged+=new System.Windows.SizeChangedEventHandler(Niconico_SizeChanged);
            // Called once directly so RowMax and the image sizes are set before the res view is
            // built. The handler ignores both arguments.
            Niconico_SizeChanged(null,null);
            

            SettingManager.SettingUpdate += SettingManager_SettingUpdate;


            this.live = new LiveModule(this.View.ArgUrl, this.View.ArgTitle);

            this.resTimer = new TimerExeonce(this.レス処理, 100);

            live.TickHander += LiveThreads;
            live.NewResHander += LiveNewRes;
            live.MessageHander += LiveMessage;


            // Built before live.Load, so a ResView already exists when the first posts are
            // drained.
            UpdateResView();

            View.lblTitle.Content = View.ArgTitle;

            //ready
            live.Load();
        }

        /// <summary>
        /// 処理を解除する
        /// </summary>
        public void Unload()
        {
            this.live.Unload();
            SettingManager.SettingUpdate -= SettingManager_SettingUpdate;

            if (this.ResView != null)
                this.ResView.Unload();

            if (this.resTimer != null)
            {
                // Disposed and set to null so that a second Unload skips it.
                this.resTimer.Dispose();
                this.resTimer = null;
            }
        }

        /// <summary>
        /// スレッド一覧更新
        /// </summary>
        public void LiveThreads(List<LiveThreadItem> threadInfos)
        {
            View.DispatchASync(() =>
            {
                #region 実装

                // With no threads a notice is shown, and with one thread its title. With more, the
                // first title goes in lblTitle and the rest go one per line in lblSubTitle.
                if (threadInfos.Count == 0)
                {
                    View.lblTitle.Content = "読み込みスレッドがなくなりました";
                    View.lblSubTitle.Content = "";
                }
                else if (1 == threadInfos.Count)
                {
                    View.lblTitle.Content = threadInfos[0].LabelTitle;
                    View.lblSubTitle.Content = "";
                }
                else if (2 <= threadInfos.Count)
                {
                    View.lblTitle.Content = threadInfos[0].LabelTitle;

                    var sub = "";
                    for (var i = 1; i < threadInfos.Count; i++)
                    {
                        sub += threadInfos[i].LabelTitle + "\r\n";
                    }

                    View.lblSubTitle.Content = sub;
                }

                //スレ取得率
                if (0 < threadInfos.Count)
                {
                    var item = threadInfos[0];
                    var startColor = (System.Windows.Media.Color?)System.Windows.Media.ColorConverter.ConvertFromString("#7100FF00");
                    var  endColor = System.Windows.Media.Colors.Red;
                    // The read percentage is rounded down to a multiple of 10: CurrentNo 537 of
                    // ThreadMax 1000 gives 53.7, truncated to 53 and then to 50.
                    var val = ((int)((double)item.CurrentNo/item.ThreadMax*100) / 10) * 10;
                    View.lblTitle.Background = new System.Windows.Media.SolidColorBrush(Extensions.PersentColor(startColor.Value, endColor, val));
                }

                if (0 < threadInfos.Count)
                {
                    // Example: DefalutSec 5000 with 2 threads gives sec 12000. A queue of 60 posts
                    // then yields TickAdd 60 / 120 = 0.5, one post every second timer call, which
                    // spreads the current backlog over sec/100 calls.
                    var sec = threadInfos[0].DefalutSec * 2 + threadInfos.Count * 1000;

                    //処理速度計算
                    //100ms * items.Count / Sec / 100ms;
                    this.TickAdd = (double)this.ResQueue.Count / (sec / 100);
                }

                #endregion
            });
        }

        /// <summary>
        /// 新着レス
        /// </summary>
        public void LiveNewRes(LiveThreadItem liveItem, List<BbsResItem> items)
        {
            //実行アブート
            if (items.Count == 0 || items[0].No == 1)
            {
                // Empty batches and any batch whose first post is No 1 are dropped whole.
                return;
            }

            View.DispatchASync(() =>
            {
                #region 実装

                //キューに積む
                foreach (var item in items)
                {
                    // Queued inside DispatchASync, the same wrapper the drain in レス処理 uses.
                    this.ResQueue.Enqueue(item);
                }

                // One extra unit of credit per batch, so a batch can start showing on the next
                // timer call even when TickAdd is small.
                this.TickTotal += 1d;

                #endregion
            });
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public void LiveMessage(string message)
        {
            this.View.FlowMessage(message);
        }

        /// <summary>
        /// 終了
        /// </summary>
        public void LiveManagerExit()
        {
            this.View.FlowMessage("todo:なぜか終了");
        }

        #region 画面表示

        /// <summary>
        /// １レス処理
        /// 100msで実行
        /// </summary>
        private void レス処理()
        {
            //アブート
            if (ResQueue.Count == 0)
                return;

            // Credit grows only while posts are waiting, because an empty queue returns above. It
            // is added before the ResView check, so it also keeps growing while no view is set.
            // With TickAdd 0.5, the first call reaches 0.5 and returns, and the second reaches 1
            // and shows one post.
            this.TickTotal += this.TickAdd;
            if (this.TickTotal < 1d)
                return;

            //アブート
            if (this.ResView == null)
                return;

            this.View.DispatchASync(() =>
            {
                #region 実装

                // Shows at most one post per whole unit of credit: TickTotal 2.3 shows up to two
                // posts and leaves 0.3 for later calls.
                while(ResQueue.Count != 0)
                {
                    //タイミング調整
                    if (this.TickTotal < 1d)
                        break;

                    var item = ResQueue.Peek();
                    //次項目に進め
                    if(item == null)
                        break;

                    //描画実行
                    // If the view refuses the post it stays at the head of the queue and the
                    // credit is kept, so it is retried next tick in the same order.
                    if (!this.ResView.Run(item))
                        break;

                    this.TickTotal -= 1d;
                    ResQueue.Dequeue();
                }

                #endregion
            });
        }

        /// <summary>
        /// 画面のサイズ変更
        /// </summary>
        private void Niconico_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            //行数計算
            RowMax = (int)(this.View.Height / this.View.Setting.Overflow_FontSize);

            //画像サイズ
            ImageWidth = (int)(this.View.Width / ImageMax);
            // ImageHeight uses half the divisor of ImageWidth. RowMax above truncates Height /
            // Overflow_FontSize, so a height of 400 with font size 18 gives 22 rows.
            ImageHeight = (int)(this.View.Height / ImageMax * 2);
        }
        #endregion

        #region 表示切替

        public void Refresh()
        {
            this.live.refresh(0);
        }

        /// <summary>
        /// 表示状態のみ切り替わった時
        /// </summary>
        public void UpdateResView()
        {
            //クリア
            if (this.ResView != null)
            {
                // The old view is unloaded before a new one is built, so only one res view is
                // loaded at a time.
                this.ResView.Unload();
                this.ResView = null;
            }

            //リストビュー
            if (this.View.DataContext.IsViewFlow)
            {
                // Flags are tested in the order Flow, OneList, List, None, and the first true one
                // wins. If none is true, ResView stays null and queued posts wait.
                this.ResView = new NicoHeehaw.View.Niconico.ResView.Flow(this);

                this.ResView.Load();
            }
            else if (this.View.DataContext.IsViewOneList)
            {
                this.ResView = new NicoHeehaw.View.Niconico.ResView.OneList(this);

                this.ResView.Load();
            }
            else if (this.View.DataContext.IsViewList)
            {
                this.ResView = new NicoHeehaw.View.Niconico.ResView.List(this);

                this.ResView.Load();
            }
            else if (this.View.DataContext.IsViewNone)
            {
                this.ResView = new NicoHeehaw.View.Niconico.ResView.None(this);
                this.ResView.Load();
            }
        }

        #endregion

        /// <summary>
        /// 設定変更時
        /// </summary>
        void SettingManager_SettingUpdate(object sender, EventArgs e)
        {
            // Rerun because RowMax depends on the configured Overflow_FontSize.
            this.Niconico_SizeChanged(null, null);
        }

        #endregion

    }
}
