/*
 * Shows or hides the green frame rectangle of the NiconicoView by polling the mouse. Load sets up
 * a TimerExeonce with frameTick and 500. Each tick queues work on the view that compares the
 * cursor with its last position and with a band around the view's edge. IsShowOne, set from
 * outside, forces the frame for one tick and is then cleared, while IsShowInfinity holds it on
 * during ShowSplash's fade. frameShow touches the UI only when the visible state changes.
 */
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Utility;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Form = System.Windows.Forms;

namespace NicoHeehaw.View.Niconico
{
    public class FrameModule : IModule
    {
        /// <summary>
        /// Cleared at the end of every tick that gets past the still-mouse check, so a single set
        /// shows the frame once.
        /// </summary>
        public bool IsShowOne
        {
            get;
            set;
        }
        public bool IsShowInfinity
        {
            get;
            set;
        }
        /// <summary>
        /// Mirrors what frameShow last applied; it starts false, so the frameShow(false) call in
        /// Load returns at once.
        /// </summary>
        public bool IsShow
        {
            get;
            set;
        }

        #region プロパティ

        public string Debug { get { return ""; } }

        #endregion
        private TimerExeonce timer;
        private NiconicoView View;
        /// <summary>
        /// Width of the band on each side of the view's edge, in the view's own units.
        /// </summary>
        public const double 許容範囲 = 40;
        public FrameModule(NiconicoView view)
        {
            this.View = view;
        }

        #region IModule
        public void Load()
        {
            timer = new TimerExeonce(frameTick, 500);
            frameShow(false);
        }
        public void Unload()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        #endregion


        /// <summary>
        /// An unchanged position hides the frame, so a still mouse makes it go away on the next
        /// tick, unless IsShowOne or IsShowInfinity asks for it.
        /// </summary>
        private Point oldMousePos;
        private void frameTick()
        {
            this.View.DispatchASync(() =>
            {
                var s = Form.Control.MousePosition;
                var ms = new Point(s.X, s.Y);
                if (ms == oldMousePos && !IsShowOne && !IsShowInfinity)
                {
                    frameShow(false);
                    return;
                }
                var startPoint = new Point(View.Left, View.Top);
                var endPoint =new Point(View.Left + View.Width, View.Top+ View.Height);
                var nicoRect = new Rect(startPoint, endPoint);
                // The frame shows when the mouse is within a 40 px band on either side of the
                // edge: inside the outer rect but outside the inner one, which is empty for a window
                // smaller than the two bands.
                var inRect = new Rect(nicoRect.Left + 許容範囲, nicoRect.Top + 許容範囲, Math.Max(0, nicoRect.Width - 許容範囲 * 2), Math.Max(0, nicoRect.Height - 許容範囲 * 2));
                var outRect = new Rect(nicoRect.Left - 許容範囲, nicoRect.Top - 許容範囲, nicoRect.Width + 許容範囲 * 2, nicoRect.Height + 許容範囲 * 2);
                // && binds tighter than ||, so either flag alone shows the frame. Example: Left
                // 100, Width 300 gives an outer span of 60 to 440 and an inner span of 140 to 360,
                // so x = 120 lies in the band if y does too.
                if (outRect.InPoint(ms) && inRect.OutPoint(ms) || IsShowOne || IsShowInfinity)
                {
                    frameShow(true);
                }
                else
                {
                    frameShow(false);
                }

                oldMousePos = ms;
                IsShowOne = false;

            });
        }
        /// <summary>
        /// Returns early when nothing changes, so the brushes are not rebuilt on every tick.
        /// </summary>
        private void frameShow(bool show)
        {
            if (IsShow == show)
                return;

            IsShow = show;
            if (show)
            {
                View.rctFrame.Stroke = new SolidColorBrush(Colors.Green);
                View.rctFrame.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the rectangle keeps its layout space.
                View.rctFrame.Stroke = new SolidColorBrush(Colors.Transparent);
                View.rctFrame.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Keeps the frame shown through IsShowInfinity during the 1.5 s fade of rctFrameFill from
        /// white to transparent. On completion it releases the flag and clears rctFrame's Fill, and
        /// later ticks fall back to the mouse rules.
        /// </summary>
        public void ShowSplash()
        {
            this.IsShowInfinity = true;
            var fade = new ColorAnimation
            {
                From = Colors.White,
                To = Colors.Transparent,
                Duration = TimeSpan.FromMilliseconds(1500)
            };
            fade.Completed += (_, __) =>
            {
                this.IsShowInfinity = false;
                this.View.rctFrame.Fill = null;
            };
            View.rctFrameFill.BeginAnimation(SolidColorBrush.ColorProperty, fade);
        }
    }
}
