/*
 * Boots the WPF application: it installs a handler that shows unhandled dispatcher exceptions
 * instead of ending the process, starts a series of static managers, copies proxy and ad-thread
 * settings into Bbs.Const, and shows the main view. If StartUpManager reports IsClient, the
 * process shuts down before the other managers start. On exit the managers are stopped roughly in
 * reverse order.
 */
using System;
using System.Diagnostics;
using System.Windows;

using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;

namespace NicoHeehaw
{
    /// <summary>
    /// アプリケーション クラス
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// OnStartup
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The handler is registered before any manager starts, so dispatcher exceptions after
            // startup are reported rather than fatal.
            Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(未処理例外);
            try
            {
                StartUpManager.Start();
                if (StartUpManager.IsClient)
                {
                    // In this branch no other manager starts and no window opens.
                    Current.Shutdown();
                }
                else
                {
                    SettingManager.Start();
                    BbsManager.Start();
                    NetManager.Start();
                    KakikoManager.Start();
                    TVManager.Start();
                    ImageManager.Start();
                    LiveManager.Start();
                    ResItemManager.Start();

                    // Called once directly so Bbs.Const holds the current values before the main
                    // view opens. Subscribing alone would leave them unset until the first update
                    // event.
                    SettingManager_SettingUpdate(null, null);
                    SettingManager.SettingUpdate += new EventHandler(SettingManager_SettingUpdate);

                    View.MainView.Create().Show();
                }
            }
            catch (Exception ex)
            {
                // 起動できなかったことを知らせて終わる（メインウィンドウが無いまま残さない）
                MessageBox.Show(ex.Message);
                Current.Shutdown();
            }
        }

        /// <summary>
        /// OnExit
        /// </summary>
        /// <param name="e">e</param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            try
            {
                // One try block covers every Quit call, so an exception in one skips all those
                // after it. NetManager quits after BbsManager, though it also started after it.
                ResItemManager.Quit();
                LiveManager.Quit();
                ImageManager.Quit();
                TVManager.Quit();
                KakikoManager.Quit();
                BbsManager.Quit();
                NetManager.Quit();
                SettingManager.Quit();
                StartUpManager.Quit();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 未処理例外
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 未処理例外(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
            // The loop walks to the innermost exception, so only the root cause's message and
            // stack are shown and logged.
            Exception ex = e.Exception;
            while (ex.InnerException != null) ex = ex.InnerException;

            string msg = "【メッセージ】\n{0}\n【スタック】\n{1}\n";
            msg = string.Format(msg, ex.Message, ex.StackTrace);
            Log.Debug(ex);
            MessageBox.Show(msg);
        }

        /// <summary>
        /// 設定更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SettingManager_SettingUpdate(object sender, EventArgs e)
        {
            Bbs.Const.ProxyHost = SettingManager.NicoHeehaw.ProxyHost;
            Bbs.Const.ProxyPort = SettingManager.NicoHeehaw.ProxyPort;
            Bbs.Const.AdThreadIgnore = SettingManager.NicoHeehaw.AdThreadIgnore;
        }

        /// <summary>
        /// Main
        /// </summary>
        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            // Run blocks until the application shuts down.
            app.Run();
        }
    }
}
