/*
 * Turns mouse input on a NiconicoView overlay into moving, edge and corner resizing, docking and
 * closing. A left press picks a mode from where the pointer sits: a 7-unit band along each edge
 * means resize, and the interior means drag. A right press picks WindowCapture, and both kinds of
 * press store the screen position and capture the mouse. Moves with the left button held apply the
 * screen-space delta since the last position to Left, Top, Width and Height, and other moves only
 * update the cursor. Release clears the mode; after a right-button capture it asks the view's
 * DockModule to dock at the release point if the pointer moved, and CaptureType and oldMousePos
 * carry this state between handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NicoHeehaw.View.Niconico
{
    /// <summary>
    /// モジュール
    /// </summary>
    public class MouseModule : Framework.IModule
    {
        #region フィールド

        /// <summary>
        /// 取得状態
        /// </summary>
        public CaptureTypeEnum CaptureType;

        /// <summary>
        /// 以前の状態
        /// </summary>
        private System.Windows.Point oldMousePos;

        #endregion


        #region プロパティ

        /// <summary>
        /// 画面
        /// </summary>
        private NiconicoView View { get; set; }

        #endregion


        #region 列挙体

        /// <summary>
        /// Mode of the current press. It is None when idle, DragAndDrop or a Resize value after a
        /// left press depending on pointer position, and WindowCapture after a right press.
        /// </summary>
        public enum CaptureTypeEnum
        {
            None,
            DragAndDrop,
            ResizeTop,
            ResizeTopLeft,
            ResizeTopRight,
            ResizeBottom,
            ResizeBottomLeft,
            ResizeBottomRight,
            ResizeRight,
            ResizeLeft,
            WindowCapture,
        }

        #endregion


        #region メソッド


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MouseModule(NiconicoView view)
        {
            // One instance per overlay; Load attaches its handlers to the view's own mouse events
            // and Unload removes them.
            this.View = view;
        }

        /// <summary>
        /// 処理を追加する
        /// </summary>
        public void Load()
        {
            // Load and Unload must be paired. Unload can remove freshly created delegates because
            // delegates for the same method and target compare equal.
            this.View.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.マウスダウン);
            this.View.MouseMove += new System.Windows.Input.MouseEventHandler(this.マウス移動);
            this.View.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.マウスアップ);
            this.View.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.マウスダブルクリック);
        }

        /// <summary>
        /// 処理を解除する
        /// </summary>
        public void Unload()
        {
            this.View.MouseDown -= new System.Windows.Input.MouseButtonEventHandler(this.マウスダウン);
            this.View.MouseMove -= new System.Windows.Input.MouseEventHandler(this.マウス移動);
            this.View.MouseUp -= new System.Windows.Input.MouseButtonEventHandler(this.マウスアップ);
            this.View.MouseDoubleClick -= new System.Windows.Input.MouseButtonEventHandler(this.マウスダブルクリック);
        }


        /// <summary>
        /// （実装）
        /// </summary>
        private void マウスダウン(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // The left button is tested first, so a press with both buttons held starts a drag
                // or resize, not a WindowCapture.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.CaptureType = 状態取得();
                    // Stored in screen coordinates because the window itself moves during a drag,
                    // which would shift any position measured relative to it.
                    this.oldMousePos = this.View.PointToScreen(System.Windows.Input.Mouse.GetPosition(View));

                    // Capturing keeps MouseMove and MouseUp arriving at the view when the pointer
                    // leaves it mid-drag, as a fast resize easily does.
                    this.View.CaptureMouse();
                }
                else if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed)
                {
                    this.CaptureType = CaptureTypeEnum.WindowCapture;
                    this.oldMousePos = this.View.PointToScreen(System.Windows.Input.Mouse.GetPosition(View));

                    this.View.CaptureMouse();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// （実装）
        /// </summary>
        private void マウス移動(object sender, System.Windows.Input.MouseEventArgs e)
        {
            #region アボート：マウスキャプチャ中でない

            // Only a held left button moves or resizes. A right-button capture therefore leaves
            // the window in place until release, and with no button held the cursor just shows
            // which edge a press would grab.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                マウス移動_カーソル変更();
                return;
            }

            #endregion

            マウス移動_ウィンドウ変更();
        }

        /// <summary>
        /// （実装）
        /// </summary>
        private void マウスアップ(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            switch (this.CaptureType)
            {
                case CaptureTypeEnum.None:
                    break;

                case CaptureTypeEnum.WindowCapture:

                    this.CaptureType = CaptureTypeEnum.None;
                    this.View.ReleaseMouseCapture();

                    var dockPoint = this.View.PointToScreen(System.Windows.Input.Mouse.GetPosition(View));
                    // oldMousePos is only refreshed by left-button moves, so this compares against
                    // the right-press point. A right click without moving does not dock.
                    if(this.oldMousePos != dockPoint)
                    {
                        this.View.DockModule.ChallengeDock(dockPoint);
                    }
                    break;

                default:

                    this.CaptureType = CaptureTypeEnum.None;
                    this.View.ReleaseMouseCapture();
                    break;
            }
        }

        /// <summary>
        /// （実装）
        /// </summary>
        private void マウスダブルクリック(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The overlay closes first. If it has a parent main window, that window is restored
            // from minimized and activated, then opens, with an empty title, the URL that
            // BbsManager.ThreadToBoardUrl returns for the overlay's current URL.
            this.View.Close();

            if (this.View.ArgParent != null)
            {
                this.View.ArgParent.WindowState = WindowState.Normal;
                this.View.ArgParent.Activate();

                //スレから掲示板の変更
                string url = View.NicoLiveModule.Url;
                string boardUrl = Framework.Manager.BbsManager.ThreadToBoardUrl(url);

                ViewModel.MainViewModel mainModel = this.View.ArgParent.DataContext;
                mainModel.UrlOpen(boardUrl, "");
            }
        }

        /// <summary>
        /// 画面移動マウスカーソル変更
        /// </summary>
        private void マウス移動_カーソル変更()
        {
            // Corners get diagonal cursors (top-left and bottom-right NWSE, top-right and
            // bottom-left NESW), edges get SizeNS or SizeWE, and the interior gets a hand. 状態取得
            // never returns None or WindowCapture, so those need no case and the cursor is left as
            // it was.
            switch (状態取得())
            {
                /// ドラッグ＆ドロップ
                case CaptureTypeEnum.DragAndDrop:
                    this.View.Cursor = Cursors.Hand;
                    break;

                /// アップ
                case CaptureTypeEnum.ResizeTop:
                    this.View.Cursor = Cursors.SizeNS;
                    break;


                /// アップレフ
                case CaptureTypeEnum.ResizeTopLeft:
                    this.View.Cursor = Cursors.SizeNWSE;
                    break;


                /// アップライト
                case CaptureTypeEnum.ResizeTopRight:
                    this.View.Cursor = Cursors.SizeNESW;
                    break;


                /// ダウン
                case CaptureTypeEnum.ResizeBottom:
                    this.View.Cursor = Cursors.SizeNS;
                    break;


                /// ダウンレフ
                case CaptureTypeEnum.ResizeBottomLeft:
                    this.View.Cursor = Cursors.SizeNESW;
                    break;


                /// ダウンライト
                case CaptureTypeEnum.ResizeBottomRight:
                    this.View.Cursor = Cursors.SizeNWSE;
                    break;


                /// ライト
                case CaptureTypeEnum.ResizeRight:
                    this.View.Cursor = Cursors.SizeWE;
                    break;


                /// レフ
                case CaptureTypeEnum.ResizeLeft:
                    this.View.Cursor = Cursors.SizeWE;
                    break;
            }
        }

        /// <summary>
        /// 画面移動
        /// </summary>
        private void マウス移動_ウィンドウ変更()
        {
            #region 

            var newMousePos = this.View.PointToScreen(System.Windows.Input.Mouse.GetPosition(View));
            var newMouseX = newMousePos.X;
            var newMouseY = newMousePos.Y;

            // Example: oldMousePos (100,100) and pointer (110,95) give dx 10 and dy -5.
            // oldMousePos then becomes (110,95), so each call applies only the movement since the
            // previous call.
            var dx = newMouseX - oldMousePos.X;
            var dy = newMouseY - oldMousePos.Y;
            this.oldMousePos = newMousePos;

            // A zero delta returns before FrameModule.IsShowOne is set.
            if (dx == 0 && dy == 0)
            {
                return;
            }

            #endregion


            if (this.CaptureType == CaptureTypeEnum.DragAndDrop)
            {
                //移動
                this.View.Left += dx;
                this.View.Top += dy;
            }


            switch (this.CaptureType)
            {
                case CaptureTypeEnum.ResizeTop:
                case CaptureTypeEnum.ResizeTopLeft:
                case CaptureTypeEnum.ResizeTopRight:
                    // Top edges move Top with the pointer and change Height by the opposite
                    // amount, so the bottom edge stays put. With dy -5, Top drops by 5 and Height
                    // grows by 5.
                    this.View.Top += dy;
                    // Height and Width are not checked here; NiconicoView's Height and Width
                    // setters raise any value below MinHeight/MinWidth (0) to that minimum.
                    this.View.Height -= dy;
                    break;


                case CaptureTypeEnum.ResizeBottom:
                case CaptureTypeEnum.ResizeBottomLeft:
                case CaptureTypeEnum.ResizeBottomRight:
                    // Bottom edges change only Height, since Top stays fixed.
                    this.View.Height += dy;
                    break;
            }


            switch (this.CaptureType)
            {
                case CaptureTypeEnum.ResizeTopLeft:
                case CaptureTypeEnum.ResizeBottomLeft:
                case CaptureTypeEnum.ResizeLeft:
                    // Left edges mirror the top case: Left follows dx and Width shrinks by the
                    // same amount, so the right edge stays fixed. Corner modes pass through both
                    // switches and change both axes.
                    this.View.Left += dx;
                    this.View.Width -= dx;
                    break;

                case CaptureTypeEnum.ResizeTopRight:
                case CaptureTypeEnum.ResizeBottomRight:
                case CaptureTypeEnum.ResizeRight:
                    this.View.Width += dx;
                    break;
            }

            // Set after every non-zero move, whatever the mode, including a plain drag.
            this.View.FrameModule.IsShowOne = true;
        }



        /// <summary>
        /// 現在のマウス状態を取得します
        /// </summary>
        private CaptureTypeEnum 状態取得()
        {
            // Hit-tests in coordinates relative to the view, whose own origin is 0,0. The pointer
            // counts as near an edge when it is within 7 units of it.
            var seleft = 0f;
            var setop = 0f;
            var sewidth = this.View.Width;
            var seheight = this.View.Height;
            var point = System.Windows.Input.Mouse.GetPosition(View);

            const double width = 7d;

            // Corners are tested before single edges, so a point near two edges resizes
            // diagonally. Example with Width 300 and Height 200: point (3,100) sets only left,
            // giving ResizeLeft, and point (295,195) sets right (293 < 295) and bottom (193 <
            // 195), giving ResizeBottomRight.
            var left = point.X < seleft + width;
            var right = sewidth - width < point.X;
            var top = point.Y < setop + width;
            var bottom = seheight - width < point.Y;

            //アップレフ
            if (top)
                if (left)
                    return CaptureTypeEnum.ResizeTopLeft;

            //アップライト
            if (top)
                if (right)
                    return CaptureTypeEnum.ResizeTopRight;

            //ダウンレフ
            if (bottom)
                if (left)
                    return CaptureTypeEnum.ResizeBottomLeft;

            //ダウンライト
            if (bottom)
                if (right)
                    return CaptureTypeEnum.ResizeBottomRight;


            //アップ
            if (top)
                return CaptureTypeEnum.ResizeTop;

            //ダウン
            if (bottom)
                return CaptureTypeEnum.ResizeBottom;

            //レフ
            if (left)
                return CaptureTypeEnum.ResizeLeft;

            //ライト
            if (right)
                return CaptureTypeEnum.ResizeRight;



            // Reached when the pointer is outside the 7-unit band of every edge, so a press there
            // drags the window.
            return CaptureTypeEnum.DragAndDrop;
        }

        #endregion
    }

}
