/*
 * A WPF window that hosts four modules (live, dock, frame and mouse) and a posting form for a
 * board thread. Create builds the window and its view model and attaches the window events to the
 * view model. The constructor restores geometry from settings and constructs the modules.
 * Window_Loaded copies saved display flags into the view model and loads the modules, and
 * main_Closing unloads them in reverse order and writes geometry and flags back. Posting runs on a
 * thread-pool thread, with UI changes marshalled through DispatchASync, and a timer counts down a
 * cooldown taken from a failed post. Typing in the post box looks up referenced responses
 * recursively and shows them as labels in the same stackMessage panel used by FlowMessage.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;
using NicoHeehaw.Framework.Utility;
using NicoHeehaw.ViewModel;
using NicoHeehaw.View.Controls;
using NicoHeehaw.View.Niconico;
using Bbs;
using NicoHeehaw.ViewModel.IView;

namespace NicoHeehaw.View
{
    public partial class NiconicoView : Window, INiconicoView
    {
        /// <summary>
        /// Hides Window.DataContext with a typed property. The getter uses as, so it yields null
        /// whenever the context is not a NiconicoViewModel.
        /// </summary>
        public new NiconicoViewModel DataContext
        {
            get { return base.DataContext as NiconicoViewModel; }
            set { base.DataContext =  value; }
        }

        public MainView ArgParent { get; private set; }
        public string ArgTitle { get; private set; }
        public string ArgUrl { get; private set; }

        /// <summary>
        /// Reads and writes go straight to the shared SettingManager.NicoHeehaw.Niconico object, so
        /// every window of this type shares one settings record.
        /// </summary>
        public NicoHeehaw.Framework.Manager.Setting.Niconico Setting { get { return SettingManager.NicoHeehaw.Niconico; } set { SettingManager.NicoHeehaw.Niconico = value; } }

        /// <summary>
        /// Clamps to MinWidth: with MinWidth 200, assigning 150 stores 200. Because new hides
        /// rather than overrides, only sets made through a NiconicoView-typed reference are
        /// clamped; sets through Window or a binding to the base property are not.
        /// </summary>
        public new double Width
        {
            get { return base.Width; }
            set
            {
                if (value < MinWidth)
                {
                    base.Width = MinWidth;
                    return;
                }
                base.Width = value;
            }
        }

        /// <summary>
        /// Same clamping as Width, against MinHeight.
        /// </summary>
        public new double Height
        {
            get { return base.Height; }
            set
            {
                if (value < MinHeight)
                {
                    base.Height = MinHeight;
                    return;
                }
                base.Height = value;
            }
        }

        /// <summary>
        /// Created at the end of Window_Loaded, and disposed and nulled in main_Closing.
        /// </summary>
        private TimerExeonce KakikoTimer = null;

        System.Threading.Timer debugTimer = null;
        /// <summary>
        /// Joins the three modules' Debug strings with a Japanese comma; DebugTich copies the
        /// result into lblDebug.
        /// </summary>
        public string Debug { get { return "{0}、{1}、{2}".Fmt(this.NicoLiveModule.Debug, this.DockModule.Debug, this.FrameModule.Debug); } }

        /// <summary>
        /// The constructor is private, so this is the only way to build the window. IsKakikomiShow
        /// set here is later overwritten from settings in Window_Loaded.
        /// </summary>
        public static NiconicoView Create(MainView parent, string title, string url)
        {
            var view = new NiconicoView(parent, title, url);
            var vm = new NiconicoViewModel(view);
            vm.IsKakikomiShow = true;

            view.DataContext = vm;
            view.Loaded += vm.OnLoaded;
            view.Closed += vm.OnClosed;
            view.SizeChanged += vm.OnSizeChanged;
            view.MouseDown += vm.OnMouseDown;
            view.MouseUp += vm.OnMouseUp;
            view.MouseMove += vm.OnMouseMove;
            view.MouseDoubleClick += vm.OnMouseDoubleClick;

            return view;
        }

        /// <summary>
        /// InitializeComponent must come first so the named controls exist. Width and Height go
        /// through the clamping setters, so a saved size below the minimum is raised.
        /// </summary>
        private NiconicoView(MainView parent, string title, string url)
        {
            this.InitializeComponent();

            this.ArgParent = parent;
            this.ArgTitle = title;
            this.ArgUrl = url;

            this.Top = Setting.Window.Top;
            this.Left = Setting.Window.Left;
            this.Width = Setting.Window.Width;
            this.Height = Setting.Window.Height;

            NicoLiveModule = new Niconico.NicoLiveModule(this);
            DockModule = new Niconico.DockModule(this);
            FrameModule = new Niconico.FrameModule(this);
            MouseModule = new Niconico.MouseModule(this);
        }

        /// <summary>
        /// Callable from any thread, because all work is posted to the UI thread. The message is a
        /// white-on-red TextBlock styled like lblTitle. anim1 fades it in and anim3 fades it out
        /// over the same short duration, while anim2 holds it fully visible for the longer one. All
        /// three are handed to AnimationAndDelete in that order.
        /// </summary>
        public void FlowMessage(string str)
        {
            this.DispatchASync(() =>
            {
                var stack = new TextBlock();
                stack.Text = str;
                stack.Foreground = new SolidColorBrush(Colors.White);
                stack.Background = new SolidColorBrush(Colors.Red);
                stack.FontFamily = this.lblTitle.FontFamily;
                stack.FontSize = this.lblTitle.FontSize;

                this.stackMessage.Add(stack);

                var start = new System.Windows.Duration(TimeSpan.FromMilliseconds(500.ミリ秒()));
                var end = new System.Windows.Duration(TimeSpan.FromMilliseconds(5.秒()));

                var anim1 = new DoubleAnimation(0, 1, start);
                var anim2 = new DoubleAnimation(1, 1, end);
                var anim3 = new DoubleAnimation(1, 0, start);

                stack.AnimationAndDelete(UIElement.OpacityProperty, anim1, anim2, anim3);
            });
        }

        /// <summary>
        /// Posted asynchronously, so it returns before the user dismisses the box and can be called
        /// from worker threads.
        /// </summary>
        public void DialogMessage(string str)
        {
            this.DispatchASync(() => MessageBox.Show(this, str));
        }

        public void StartFlowText(string text)
        {
        }

        public void Message(string text)
        {
        }

        /// <summary>
        /// Unlike DialogMessage, this does not dispatch, so it must run on the window's thread. The
        /// box is modal, and Close runs only after it is dismissed, which triggers main_Closing and
        /// saves settings.
        /// </summary>
        public void Error(string text)
        {
            MessageBox.Show(this, text, "エラー");
            this.Close();
        }

        /// <summary>
        /// Tracks only the labels added by ShowRefRes, so ClearRefRes removes those and leaves flow
        /// messages in stackMessage.
        /// </summary>
        public List<Controls.ResListItem> _refResLabels = new List<Controls.ResListItem>();

        /// <summary>
        /// Replaces, rather than adds to, the previous set because it clears first. Items whose No,
        /// compared as a string, is already shown are skipped, so a repeated number in list appears
        /// once.
        /// </summary>
        public void ShowRefRes(List<BbsResItem> list)
        {
            ClearRefRes();

            lock (this._refResLabels.SyncRoot())
            {
                foreach (var item in list)
                {
                    if (!this._refResLabels.Exists(x => x.No == item.No.ToString()))
                    {
                        var label = new Controls.ResListItem();
                        label.No = item.No.ToString();
                        label.Text = item.Text;
                        label.Foreground = new SolidColorBrush(Colors.White);
                        label.Background = new SolidColorBrush(Colors.Blue);
                        label.FontFamily = this.lblTitle.FontFamily;
                        label.FontSize = this.lblTitle.FontSize;

                        this.stackMessage.Add(label);
                        _refResLabels.Add(label);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the same lock as ShowRefRes. Each label is removed from the panel before the list
        /// is emptied, so no removed label stays tracked.
        /// </summary>
        public void ClearRefRes()
        {
            lock (this._refResLabels.SyncRoot())
            {
                foreach (var label in _refResLabels)
                {
                    label.Remove();
                }
                _refResLabels.Clear();
            }
        }

        
        public NicoLiveModule NicoLiveModule { get; set; }
        public DockModule DockModule { get; set; }
        public FrameModule FrameModule { get; set; }
        public MouseModule MouseModule { get; set; }

        /// <summary>
        /// KakikoTime is the remaining count shown on the button. KakikoTimeDefault is the cooldown
        /// length taken from the last BbsKakikoException, and 0 means no cooldown is active.
        /// </summary>
        private int KakikoTime { get; set; }
        private int KakikoTimeDefault { get; set; }

        /// <summary>
        /// The settings values replace the defaults from Create. Modules load in the order Mouse,
        /// NicoLive, Frame, Dock, and main_Closing unloads them in the reverse order.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext.IsKakikomiShow = Setting.ShowKakiko;
            this.DataContext.IsViewFlow = Setting.ShowViewFlow;
            this.DataContext.IsViewOneList = Setting.ShowViewOneList;
            this.DataContext.IsViewList = Setting.ShowViewList;
            this.DataContext.IsViewNone = Setting.ShowViewNone;

            this.DataContext.KakikomiName = SettingManager.NicoHeehaw.KakikoName;
            this.DataContext.KakikomiMail = SettingManager.NicoHeehaw.KakikoMail;

            MouseModule.Load();
            this.NicoLiveModule.Load();
            this.FrameModule.Load();
            this.DockModule.Load();
            // Falls back to "なし" when ArgTitle has no value.
            this.lblTitle.Content = ArgTitle.HasValue() ? ArgTitle : "なし";
            this.lblSubTitle.Content = "";
            this.lblDebug.Remove();

            FrameModule.ShowSplash();
            // Started last, after the modules are loaded; each tick calls KakikoTimeTick.
            KakikoTimer = new TimerExeonce(KakikoTimeTick, 1000);
        }

        /// <summary>
        /// Timers are disposed before the modules unload. Settings are then copied back for the
        /// next constructor and Window_Loaded to restore.
        /// </summary>
        private void main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (debugTimer != null)
            {
                debugTimer.Dispose();
                debugTimer = null;
            }

            if (KakikoTimer != null)
            {
                KakikoTimer.Dispose();
                KakikoTimer = null;
            }


            this.DockModule.Unload();
            this.FrameModule.Unload();
            this.NicoLiveModule.Unload();
            MouseModule.Unload();

            // The casts truncate, so a Left of 812.6 is saved as 812.
            this.Setting.Window.Top = (int)this.Top;
            this.Setting.Window.Left = (int)this.Left;
            this.Setting.Window.Width = (int)this.Width;
            this.Setting.Window.Height = (int)this.Height;

            this.Setting.ShowKakiko = this.DataContext.IsKakikomiShow;
            this.Setting.ShowViewFlow = this.DataContext.IsViewFlow;
            this.Setting.ShowViewOneList = this.DataContext.IsViewOneList;
            this.Setting.ShowViewList = this.DataContext.IsViewList;
            this.Setting.ShowViewNone = this.DataContext.IsViewNone;

            SettingManager.NicoHeehaw.KakikoName = this.DataContext.KakikomiName;
            SettingManager.NicoHeehaw.KakikoMail = this.DataContext.KakikomiMail;
        }

        /// <summary>
        /// The field values are read here, on the UI thread, because WPF controls cannot be read
        /// from the pool thread that does the post.
        /// </summary>
        private void btnKakiko_Click(object sender, RoutedEventArgs e)
        {
            var threadUrl = this.NicoLiveModule.Url;
            var name = this.txtKakikoName.Text;
            var mail = this.txtKakikoMail.Text;
            var text = this.txtKakikoText.Text;

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Set only after Kakiko returns without throwing; the finally block uses it to
                // decide whether to clear the text.
                var kakikoOK = false;
                try
                {
                    // Subscribed only while this post runs and removed in finally. The event is
                    // static, so meanwhile a prompt from another window's post reaches this one too.
                    Event.BbsKakikoConfirm += KakikoConfirm;

                    // Inputs are disabled asynchronously, so the post may already be underway
                    // before the controls grey out.
                    this.DispatchASync(() =>
                    {
                        this.btnKakiko.IsEnabled = false;
                        this.txtKakikoName.IsEnabled = false;
                        this.txtKakikoMail.IsEnabled = false;
                        this.txtKakikoText.IsEnabled = false;
                    });

                    // Runs synchronously on the pool thread; confirmation prompts raised during it
                    // arrive through KakikoConfirm.
                    KakikoManager.Kakiko(threadUrl, name, mail, text);
                    kakikoOK = true;
                }
                catch (BbsKakikoException ex)
                {
                    // This dispatch is queued before the one in finally, so KakikoTimeDefault is
                    // already set when finally copies it into KakikoTime. With ex.KakikoTime 30,
                    // both values become 30, and the timer then counts 29, 28 and so on.
                    this.DispatchASync(() =>
                    {
                        this.KakikoTime = this.KakikoTimeDefault = ex.KakikoTime;
                        this.DialogMessage("書き込みに失敗しました" + "\r\n" + ex.Message);
                    });
                }
                catch (Exception ex)
                {
                    this.DispatchASync(() =>
                    {
                        this.DialogMessage("書き込みに失敗しました" + "\r\n" + ex.Message);
                    });
                }
                finally
                {
                    Event.BbsKakikoConfirm -= KakikoConfirm;

                    // Re-enables everything even during a cooldown; the next timer tick disables
                    // the button again while KakikoTime is not below zero.
                    this.DispatchASync(() =>
                    {
                        if (kakikoOK)
                        {
                            this.txtKakikoText.Text = "";
                        }

                        this.btnKakiko.IsEnabled = true;
                        this.txtKakikoName.IsEnabled = true;
                        this.txtKakikoMail.IsEnabled = true;
                        this.txtKakikoText.IsEnabled = true;
                        this.txtKakikoText.Focus();

                        // Restarts the countdown from the full cooldown after each attempt; with
                        // no cooldown, this stays 0.
                        this.KakikoTime = this.KakikoTimeDefault;
                    });
                }
            }, null);
        }

        /// <summary>
        /// Shift+Return posts only when the button is enabled, so it cannot start a second post
        /// during one in progress or during a cooldown. Marking the event handled stops the key
        /// from going further.
        /// </summary>
        private void txtKakikoText_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return
                 && (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) ==
                    System.Windows.Input.ModifierKeys.Shift && this.btnKakiko.IsEnabled)
            {
                this.btnKakiko_Click(null, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// func is declared before it is assigned so the lambda can call itself. Each newly found
        /// item's own text is searched again, so chains of references are followed. The Exists
        /// check stops cycles: if 5 refers to 3 and 3 refers to 5, each is added once.
        /// </summary>
        private void txtKakikoText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Action<string, List<BbsResItem>> func = null;
            func = (str, ret) =>
            {
                var nos = str.ToRefRes();
                var items = ResItemManager.Get(this.NicoLiveModule.Url,nos);
                foreach (var item in items)
                {
                    if (!ret.Exists(x => x.No == item.No))
                    {
                        ret.Add(item);
                        func(item.Text, ret);
                    }
                }
            };

            var text = this.txtKakikoText.Text;
            var ret = new List<BbsResItem>();
            func(text, ret);

            // Results are shown in ascending No. For example, text referring to 7, where 7 refers
            // to 2, collects [7, 2] and displays 2 then 7.
            if (0 < ret.Count)
            {
                ret = ret.OrderBy(x => x.No).ToList();
                this.ShowRefRes(ret);
            }
            else
            {
                this.ClearRefRes();
            }
        }


        /// <summary>
        /// Called from the timer and returns at once when no cooldown is active. With a default of
        /// 3, successive ticks show あと2秒, あと1秒 and あと0秒; the next tick reaches -1 and runs the
        /// release branch.
        /// </summary>
        private void KakikoTimeTick()
        {
            if (this.KakikoTimeDefault == 0) return;

            this.DispatchASync(() =>
            {
                this.KakikoTime--;
                // Once this goes below zero the button is released and the cooldown ends, so later
                // ticks leave a post in progress alone.
                if (this.KakikoTime < 0)
                {
                    this.btnKakiko.Content = "書き込み";
                    this.btnKakiko.IsEnabled = true;
                    this.KakikoTimeDefault = 0;

                    // Grey backgrounds mark the cooldown, and white restores the normal look.
                    this.txtKakikoText.Background = this.txtKakikoName.Background = this.txtKakikoMail.Background = Brushes.White;
                }
                else
                {
                    this.btnKakiko.Content = "あと{0}秒".Fmt(this.KakikoTime);
                    this.btnKakiko.IsEnabled = false;
                    this.txtKakikoText.Background = this.txtKakikoName.Background = this.txtKakikoMail.Background = Brushes.Gray;
                }
            });
        }

        /// <summary>
        /// Raised on the posting thread. DispatchSync blocks that thread until the user answers, so
        /// the Handled value is set before the raiser reads it. It is skipped when an earlier
        /// subscriber already set Handled. Cancel leaves Handled false.
        /// </summary>
        private void KakikoConfirm(object sender, BbsKakikoConfirmEventArgs args)
        {
            this.DispatchSync(() =>
            {
                if (!args.Handled)
                {
                    var ret = MessageBox.Show(this, args.Message, "書き込み確認", MessageBoxButton.OKCancel);
                    if (ret == MessageBoxResult.OK) args.Handled = true;
                }
            });
        }

        /// <summary>
        /// Copies the combined module Debug string into lblDebug on the UI thread.
        /// </summary>
        private void DebugTich(object state)
        {

            this.DispatchASync(() =>
            {
                this.lblDebug.Content = this.Debug;
            });
        }

        /// <summary>
        /// Flips the posting-form visibility; the value is saved as ShowKakiko on close.
        /// </summary>
        private void MenuItem_書き込みウィンドウ表示(object sender, RoutedEventArgs e)
        {
            this.DataContext.IsKakikomiShow = !this.DataContext.IsKakikomiShow;
        }

        /// <summary>
        /// Refreshes the live module, then confirms with a flow message.
        /// </summary>
        private void MenuItem_類似スレ読込(object sender, RoutedEventArgs e)
        {
            NicoLiveModule.Refresh();
            FlowMessage("類似スレを読み込みました");
        }

        /// <summary>
        /// Each of the four view handlers sets exactly one of the four flags, keeping them mutually
        /// exclusive, then calls UpdateResView so the live module applies the choice.
        /// </summary>
        private void MenuItem_表示_ニコニコ(object sender, RoutedEventArgs e)
        {
            DataContext.IsViewFlow = true;
            DataContext.IsViewOneList = false;
            DataContext.IsViewList = false;
            DataContext.IsViewNone = false;
            NicoLiveModule.UpdateResView();            
        }

        /// <summary>
        /// One-line list view only.
        /// </summary>
        private void MenuItem_表示_１行リスト(object sender, RoutedEventArgs e)
        {
            DataContext.IsViewFlow = false;
            DataContext.IsViewOneList = true;
            DataContext.IsViewList = false;
            DataContext.IsViewNone = false;
            NicoLiveModule.UpdateResView();
        }

        /// <summary>
        /// List view only.
        /// </summary>
        private void MenuItem_表示_リスト(object sender, RoutedEventArgs e)
        {
            DataContext.IsViewFlow = false;
            DataContext.IsViewOneList = false;
            DataContext.IsViewList = true;
            DataContext.IsViewNone = false;
            NicoLiveModule.UpdateResView();
        }

        /// <summary>
        /// Hides the responses: only IsViewNone is set.
        /// </summary>
        private void MenuItem_表示_表示しない(object sender, RoutedEventArgs e)
        {
            DataContext.IsViewFlow = false;
            DataContext.IsViewOneList = false;
            DataContext.IsViewList = false;
            DataContext.IsViewNone = true;
            NicoLiveModule.UpdateResView();
        }

        
    }
}
