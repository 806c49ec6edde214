/*
 * Docks the NiconicoView overlay onto whichever window lies under it and keeps it there. Docking
 * starts from DockCheck, which runs on load and after each mouse-up, or from ChallengeDock with a
 * screen point. DockStart records the view's margins to the target's rectangle and sets up
 * dockTimer with DockTick. Each tick, unless the mouse module is capturing, queues
 * FollowDockTarget on the view; it moves and resizes the view when the target's rectangle changes
 * and sets Topmost from the foreground window. DockStop clears the target, disposes the timer and
 * restores Topmost, and a zero dockWHND is the single not-docked state.
 */
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Utility;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Form = System.Windows.Forms;

namespace NicoHeehaw.View.Niconico
{
    /// <summary>
    /// ドック機能を担当するクラスです
    /// </summary>
    public class DockModule
    {
        #region プロパティ
        public string Debug { get { return "Dock({0})".Fmt(dockWHND); } }
        /// <summary>
        /// Docked exactly when dockWHND holds a handle; within this class only DockStop sets it
        /// back to zero.
        /// </summary>
        public bool IsDocking { get { return dockWHND != IntPtr.Zero; } }
        TimerExeonce dockTimer
        {
            get;
            set;
        }
        NiconicoView View
        {
            get;
            set;
        }

        #endregion

        #region コンストラクタ

        public DockModule(NiconicoView view)
        {
            this.View = view;
        }

        #endregion


        #region IModule メンバー

        public void Load()
        {
            // Unload removes the same handler; delegates built from the same method and target
            // compare equal, so that unsubscribe matches this one.
            this.View.MouseUp += new System.Windows.Input.MouseButtonEventHandler(DockCheck);
            // Called once with null arguments so a view already lying over a window docks at load;
            // DockCheck ignores both arguments.
            DockCheck(null, null);
        }
        public void Unload()
        {
            this.View.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(DockCheck);
            // Disposes and clears the follow timer the same way DockStop does.
            if (dockTimer != null)
            {
                dockTimer.Dispose();
                dockTimer = null;
            }
        }

        #endregion

        #region ドック設定

        /// <summary>
        /// ドッキングする対象のウィンドウを探します。
        /// </summary>
        /// <param name="mp">スクリーン座標</param>
        public void ChallengeDock(Point mp)
        {
            // The search and the margin updates are queued through View.DispatchASync, so the
            // caller returns before docking is decided.
            this.View.DispatchASync(new Action(() =>
            {
                // A point on the overlay itself gives zero; then nothing is docked and a current
                // dock is kept.
                var hwnd = GetHWndFromScreenPos(mp);

                if (hwnd == IntPtr.Zero)
                    return;

                DockStart(hwnd);

                // DockStart's measured margins are replaced by 2 on every side, and 前回の位置 is
                // zeroed so the next FollowDockTarget finds a changed rectangle and fits the view
                // 2 px inside the target on all edges.
                相対 = new Win32API.RECT();
                相対.left = 2;
                相対.top = 2;
                相対.right = 2;
                相対.bottom = 2;
                前回の位置 = new Win32API.RECT();
            }));

        }
        Win32API.RECT 前回の位置 = new Win32API.RECT();
        Win32API.RECT 相対 = new Win32API.RECT();
        bool dockIsTop = true;

        /// <summary>
        /// Docks only when all four probe points, each 1 px outside a corner of the view, hit the
        /// same window that is not the view; any mismatch or miss undocks. Example: Left 100, Top
        /// 50, Width 300, Height 200 probes (99,49), (401,49), (99,251) and (401,251).
        /// </summary>
        private void DockCheck(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var win頂上 = (int)View.Top - 1;
            var win底 = (int)(View.Top + View.Height) + 1;
            var win左 = (int)View.Left - 1;
            var win右 = (int)(View.Left + View.Width) + 1;

            IntPtr 左上 = GetHWndFromScreenPos(new Win32API.POINT(win左, win頂上));
            IntPtr 右上 = GetHWndFromScreenPos(new Win32API.POINT(win右, win頂上));
            IntPtr 左下 = GetHWndFromScreenPos(new Win32API.POINT(win左, win底));
            IntPtr 右下 = GetHWndFromScreenPos(new Win32API.POINT(win右, win底));

            var allIsSameWhnd = IntPtr.Zero != 左上 && 左上 == 右上 && 右上 == 左下 && 左下 == 右下;

            if (allIsSameWhnd)
                DockStart(左上);
            else
                DockStop();
        }

        private void DockStart(IntPtr newWHND)
        {
            // Margins and 前回の位置 are refreshed on every call, even for the window already docked,
            // so a mouse-up after moving or resizing the view inside the target keeps the new
            // placement.
            var r = new Win32API.RECT();
            Win32API.GetWindowRect(newWHND, ref r);

            // Margins from each edge of the target; FollowDockTarget keeps these fixed as the
            // target moves or resizes.
            相対.top = (int)View.Top - r.top;
            相対.left = (int)View.Left - r.left;
            相対.bottom = r.bottom - (int)(View.Top + View.Height);
            相対.right = r.right - (int)(View.Left + View.Width);

            前回の位置 = r;

            // Re-docking to the same window stops here, so no new timer or message is produced.
            if (newWHND == dockWHND)
                return;

            // Undocks any previous target first; DockStop disposes the timer, so the null check
            // below then builds a fresh one.
            DockStop();
            dockWHND = newWHND;

            if (dockTimer == null)
            {
                dockTimer = new TimerExeonce(DockTick, 100);
            }
            View.FlowMessage("ドッキング開始");
        }

        private void DockStop()
        {
            if (dockWHND == IntPtr.Zero)
                return;
            dockWHND = IntPtr.Zero;
            // While docked, DockTich_ChangeTopLevel may have turned Topmost off; undocking puts
            // the view back on top.
            View.Topmost = true;
            if (dockTimer != null)
            {
                dockTimer.Dispose();
                dockTimer = null;
            }
            View.FlowMessage("ドッキング解除");
        }

        /// <summary>
        /// ドッキングする対象のウィンドウ
        /// </summary>
        IntPtr dockWHND = IntPtr.Zero;
        private void DockTick()
        {
            if (dockWHND == IntPtr.Zero)
                return;

            // Handleがドラッグ中は処理しない
            if (View.MouseModule.CaptureType != MouseModule.CaptureTypeEnum.None)
                return;

            // The tick only dispatches; reading the target's rectangle and moving the view happen
            // inside FollowDockTarget.
            View.DispatchASync(FollowDockTarget);
        }

        /// <summary>
        /// The view is topmost only while the foreground window is the top-level parent of the dock
        /// target.
        /// </summary>
        private void DockTich_ChangeTopLevel()
        {
            IntPtr winDokujiTopMost = Win32API.GetForegroundWindow();
            IntPtr windockWHND = Win32API.GetTopParent(dockWHND);

            if (winDokujiTopMost == windockWHND)
            {
                dockIsTop = View.Topmost = true;
            }
            else
            {
                dockIsTop = View.Topmost = false;
            }
        }
        /// <summary>
        /// Coordinates are truncated by the int cast, e.g. 120.7 becomes 120.
        /// </summary>
        private IntPtr GetHWndFromScreenPos(Point pos)
        {
            return GetHWndFromScreenPos(new Win32API.POINT((int)pos.X, (int)pos.Y));
        }
        /// <summary>
        /// Returns zero when the window under the point is this view's own handle, so the overlay
        /// never counts as a target.
        /// </summary>
        private IntPtr GetHWndFromScreenPos(Win32API.POINT pos)
        {
            IntPtr winSelfTopMost = new WindowInteropHelper(View).Handle;
            IntPtr hwnd = Win32API.WindowFromPoint(pos);
            if (winSelfTopMost == hwnd)
            {
                return IntPtr.Zero;
            }
            else
            {
                return hwnd;
            }
        }

        /// <summary>
        /// A failed GetWindowRect, as for a handle that no longer names a window, ends the dock.
        /// </summary>
        private void FollowDockTarget()
        {
            var r = new Win32API.RECT();

            if (!Win32API.GetWindowRect(dockWHND, ref r))
            {
                DockStop();
                View.FlowMessage("ドッキング対象のウィンドウを見失いました");
                return;
            }

            // Topmost is re-evaluated on every tick, whether or not the target moved.
            DockTich_ChangeTopLevel();
            // 前回チェック時から座標値が変化している場合、ドック対象の以前の座標値から相対位置にあるように移動
            if (r.left != 前回の位置.left || r.top != 前回の位置.top ||
                r.right != 前回の位置.right || r.bottom != 前回の位置.bottom)
            {
                前回の位置 = r;
                // Example: a target at (0,0)-(800,600) with margins of 2 gives Top 2, Left 2,
                // Width 796, Height 596.
                View.Top = r.top + 相対.top;
                View.Left = r.left + 相対.left;
                View.Width = (r.right - r.left) - (相対.left + 相対.right);
                View.Height = (r.bottom - r.top) - (相対.top + 相対.bottom);
                // Asks FrameModule to show the frame for one tick so the move is visible.
                View.FrameModule.IsShowOne = true;
            }
        }

        #endregion



    }
}
