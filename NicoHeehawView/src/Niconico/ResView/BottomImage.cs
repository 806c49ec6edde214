/*
 * Shows pictures linked in comments along the bottom of the view. Run accepts a comment only when
 * images are enabled and its text holds an image link. A thread pool worker then resolves the
 * links to local paths through ImageManager and queues them, while Run returns true at once. Each
 * timer tick takes one path, builds a bitmap on the view, fits it inside nlm.ImageWidth by
 * nlm.ImageHeight and adds it to drawImage with a grow, hold and shrink animation. ImagePaths is
 * the state shared between the worker and the tick, and both lock it.
 */
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework.Utility;
using NicoHeehaw.View.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace NicoHeehaw.View.Niconico.ResView
{
    /// <summary>
    /// 画像表示を行うクラス
    /// </summary>
    public class BottomImage : IResView
    {
        NicoLiveModule nlm;
        TimerExeonce ImageTimer;
        NicoImage[] Images = new NicoImage[100];

        public BottomImage(NicoLiveModule n)
        {
            this.nlm = n;
        }

        #region IModule メンバー

        public void Load()
        {
            // One queued path is taken per tick, so a burst of links appears one after another.
            ImageTimer = new TimerExeonce(画像表示Tick, 1.秒());
        }
        public void Unload()
        {
            if (ImageTimer != null)
            {
                ImageTimer.Dispose();
                ImageTimer = null;
            }
        }

        #endregion

        #region Run

        /// <summary>
        /// True consumes the comment: Flow and List stop trying their other views when this returns
        /// true.
        /// </summary>
        public bool Run(Bbs.BbsResItem res)
        {
            return
                画像判定(res) && 画像作成(res);
        }

        #endregion

        #region 処理
        const string ImageUrlMatch = @"(ttp://[-_\.!~*\'()a-zA-Z0-9;\/?:\@&=+\$,%#]+\.(?:jpg|jpeg|gif|png|bmp))";
        /// <summary>
        /// input : 元文字列
        /// output: 必要かどうか
        /// </summary>
        /// <returns></returns>
        bool 画像判定(Bbs.BbsResItem res)
        {
            return
                SettingManager.NicoHeehaw.ImageEnable &&
                res.Text.RegMatch(ImageUrlMatch).Success;
        }
        bool 画像作成(Bbs.BbsResItem res)
        {
            // The regex runs again here because 画像判定 only reports success; a count of zero still
            // counts as handled.
            var matchs = res.Text.RegMatches(ImageUrlMatch);
            if (matchs.Count == 0)
                return true;

            // The worker captures matchs and runs after Run has already returned true, so
            // resolving paths never holds up the caller.
            this.ThreadPool(_ =>
            {
                foreach (Match item in matchs)
                {
                    // An exception for one link is swallowed so the remaining links are still
                    // processed.
                    try
                    {
                        string url = "h" + item.Value;
                        string path = ImageManager.Get(url);
                        // A link that yields no local path is skipped; later links in the same
                        // comment are still tried.
                        if (path.HasNone())
                            continue;
                        // Enqueued from a pool thread and dequeued on the UI thread; Queue<T> does
                        // no locking of its own, so both sides lock it.
                        lock (ImagePaths) ImagePaths.Enqueue(path);
                    }
                    catch
                    {

                    }
                }
            });
            return true;
        }

        #endregion

        #region 画像表示

        Queue<string> ImagePaths = new Queue<string>();
        void 画像表示Tick()
        {
            // The count is read without the lock as a quick early exit; the dequeue itself is
            // locked.
            if (ImagePaths.Count == 0)
                return;
            nlm.View.DispatchASync(() =>
            {
                BitmapImage bitmap = null;
                string url;
                // A failed dequeue, or a path that cannot form a Uri or bitmap, drops that entry;
                // the next tick moves on.
                try
                {
                    lock (ImagePaths) url = ImagePaths.Dequeue();
                    bitmap = new BitmapImage(new Uri(url));
                }
                catch
                {
                    return;
                }

                var image = new NicoImage();
                var fitSize = this.GetFitSize(bitmap);
                image.Width = fitSize.Width;
                image.Height = fitSize.Height;
                image.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                image.Stretch = System.Windows.Media.Stretch.Uniform;
                image.Source = bitmap;
                nlm.View.drawImage.Children.Add(image);
                画像アニメーション(image);


            });

        }

        /// <summary>
        /// Returns the largest size inside nlm.ImageWidth by nlm.ImageHeight that keeps the
        /// bitmap's aspect ratio, pinning the side with the larger ratio to its limit. Example: a
        /// 200x150 limit and a 400x200 bitmap give ratios 2 and 1.33, so the result is 200x100.
        /// </summary>
        System.Drawing.Rectangle GetFitSize(BitmapImage img)
        {
            var toSize = new System.Drawing.Rectangle();

            double WinMaxW = nlm.ImageWidth;
            double WinMaxH = nlm.ImageHeight;
            double bmpW = img.Width;
            double bmpH = img.Height;

            //アスペクト比(bmp / Win)
            double Bai1 = (bmpW / WinMaxW);
            double Bai2 = (bmpH / WinMaxH);

            if (Bai2 < Bai1)
            {
                toSize = new System.Drawing.Rectangle(0, 0, (int)WinMaxW, (int)(bmpH / Bai1));
            }
            else
            {
                toSize = new System.Drawing.Rectangle(0, 0, (int)(bmpW / Bai2), (int)WinMaxH);
            }

            return toSize;
        }

        void 画像アニメーション(NicoImage img)
        {
            var to0 = 500.ミリ秒().ToDuration();
            var to1 = SettingManager.NicoHeehaw.ImageTime.ToDuration();
            var to2 = 500.ミリ秒().ToDuration();
            // Three stages passed in order: width grows from 0 over 500 ms, opacity is held at 1
            // for the configured ImageTime as a pure delay, and width shrinks to 0 over 500 ms.
            var da = new DoubleAnimation { From = 0, To = img.Width, Duration = to0, };
            var da2 = new DoubleAnimation { From = 1, To = 1, Duration = to1 };
            var da3 = new DoubleAnimation { From = img.Width, To = 0, Duration = to2 };
            img.AnimationAndDelete(FrameworkElement.WidthProperty, da, UIElement.OpacityProperty, da2, FrameworkElement.WidthProperty, da3);
        }

        #endregion


    }
}
