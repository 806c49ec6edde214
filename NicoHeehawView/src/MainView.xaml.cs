/*
 * Hosts the main window and the view model built with it. When loaded, it restores the window's
 * position and size and the direct URL from SettingManager, and when closed it writes them back. A
 * URL given as the first command-line argument is passed to the view model's UrlOpen, whether it
 * comes at start-up or later through the remoting object's OnTrance event. The view model calls
 * back through the Show methods to open overlays, the settings dialog and message boxes, each
 * wrapped in DispatchASync. Closing this window shuts down the whole application.
 */
using System.Windows;
using System;
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Manager.Setting;
using NicoHeehaw.Framework.Manager.Remoting;
using NicoHeehaw.ViewModel.IView;
using NicoHeehaw.ViewModel;

namespace NicoHeehaw.View
{
    /// <summary>
    /// 画面
    /// </summary>
    public partial class MainView : Window, IMainView
    {
        #region プロパティ
        /// <summary>
        /// Hides Window.DataContext behind a typed property. The as cast yields null if anything
        /// other than a MainViewModel is set, so the handlers below depend on Create having
        /// assigned one.
        /// </summary>
        public new MainViewModel DataContext
        {
            get
            {
                return base.DataContext as MainViewModel;
            }
            set
            {
                base.DataContext = value;
            }
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private MainView()
        {
            InitializeComponent();



            // Manual stops WPF from sizing the window to its content, so the Width and Height
            // restored in MainView_Loaded are not overridden.
            this.SizeToContent = SizeToContent.Manual;
            this.Loaded += new RoutedEventHandler(MainView_Loaded);
            this.Closed += new EventHandler(MainView_Closed);
        }

        /// <summary>
        /// 生成
        /// </summary>
        public static MainView Create()
        {
            // The constructor is private, so every instance comes from here. Each one gets a view
            // model holding this view as its IMainView before any Loaded handler reads
            // DataContext.
            MainView view = new MainView();
            MainViewModel model = new MainViewModel(view);
            view.DataContext = model;

            return view;
        }

        /// <summary>
        /// ニコニコに接続
        /// </summary>
        public void ShowNiconico(string url, string title)
        {
            this.DispatchASync(() =>
            {
                var view = NiconicoView.Create(this, title, url);
                // Show leaves the overlay modeless, while the settings dialog below uses
                // ShowDialog and stays modal over this owner.
                view.Show();
            });
        }

        /// <summary>
        /// 設定を表示
        /// </summary>
        public void ShowSetting()
        {
            this.DispatchASync(() =>
            {
                var view = SettingView.Create();
                view.Owner = this;
                view.ShowDialog();
            });
        }

        /// <summary>
        /// メッセージを表示
        /// </summary>
        public void ShowDialog(string message)
        {
            this.DispatchASync(() =>
            {
                MessageBox.Show(this, message);
            });
        }


        /// <summary>
        /// 画面が作成された時
        /// </summary>
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            //初期表示
            this.DataContext.Top = SettingManager.NicoHeehaw.Main.Window.Top;
            this.DataContext.Left = SettingManager.NicoHeehaw.Main.Window.Left;
            this.DataContext.Width = SettingManager.NicoHeehaw.Main.Window.Width;
            this.DataContext.Height = SettingManager.NicoHeehaw.Main.Window.Height;

            //URL
            this.DataContext.DirectUrl = SettingManager.NicoHeehaw.Main.DirectUrl;

            //起動時引数
            StartUpManager.Server.RemotingObject.OnTrance += TraceInstance_OnTrance;
            // Subscribing first means arguments delivered later through the remoting object are
            // handled the same way. GetCommandLineArgs puts the executable path at index 0.
            ExecuteCommandLine(Environment.GetCommandLineArgs());


            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(new System.Uri("pack://application:,,,/icon.ico", System.UriKind.RelativeOrAbsolute)); 

        }

        /// <summary>
        /// 画面が閉じられた時
        /// </summary>
        private void MainView_Closed(object sender, EventArgs e)
        {
            // Unsubscribed first, so an argument that arrives through the remoting object after
            // closing no longer reaches this view model.
            StartUpManager.Server.RemotingObject.OnTrance -= TraceInstance_OnTrance;

            //現在の画面を保持
            SettingManager.NicoHeehaw.Main.Window.Top = this.DataContext.Top;
            SettingManager.NicoHeehaw.Main.Window.Left = this.DataContext.Left;
            SettingManager.NicoHeehaw.Main.Window.Width = this.DataContext.Width;
            SettingManager.NicoHeehaw.Main.Window.Height = this.DataContext.Height;

            //URLを保持
            SettingManager.NicoHeehaw.Main.DirectUrl = this.DataContext.DirectUrl;

            // Ends the application even if overlay windows are still open.
            System.Windows.Application.Current.Shutdown();
        }

        private void TraceInstance_OnTrance(NicoRemotingObject.RemotingObjectEventArg e)
        {
            ExecuteCommandLine(e.CommandArgs);
        }

        private void ExecuteCommandLine(string[] commandLine)
        {
            this.DispatchASync(() =>
            {
                // Example: ["app.exe", "url"] opens url with an empty title, while a one-element
                // array opens nothing. Remoting arguments are read by the same index.
                if (2 <= commandLine.Length)
                {
                    this.DataContext.UrlOpen(commandLine[1], "");
                }
            });

        }
    }

}
