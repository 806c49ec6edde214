/*
 * Shows each comment as one list row in a vertical stack, with the list font settings, a random
 * color and the comment number. A comment matched by KakikoManager gets a red border. Each row is
 * added to the stack and laid out, then grows open and is deleted after the list display time.
 * LineOne differs from LineMulti only in joining a comment's lines into one before display.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using NicoHeehaw.Framework.Manager;
using NicoHeehaw.Framework;
using System.Windows.Media.Animation;
using NicoHeehaw.View.Controls;

namespace NicoHeehaw.View.Niconico.ResView
{
    public class LineMulti : IResView
    {
        NicoLiveModule nlm;

        public LineMulti(NicoLiveModule n)
        {
            this.nlm = n;
        }

        #region IModule メンバー

        public void Load()
        {
        }
        public void Unload()
        {
        }

        #endregion

        #region Run

        /// <summary>
        /// Always returns true, so every comment is consumed here, even one whose layout fails and
        /// is removed.
        /// </summary>
        public new bool Run(Bbs.BbsResItem res)
        {
            return 行作成(res);
        }
        /// <summary>
        /// True joins all lines into one; false keeps the line breaks and only trims surrounding
        /// newlines.
        /// </summary>
        protected bool ModeOne = false;

        #endregion

        #region 行作成

        private bool 行作成(Bbs.BbsResItem res)
        {
            var line = new ResListItem();
            line.FontFamily = new FontFamily(SettingManager.NicoHeehaw.Niconico.List_FontFamily);
            line.FontSize = SettingManager.NicoHeehaw.Niconico.List_FontSize;
            line.FontWeight = SettingManager.NicoHeehaw.Niconico.List_FontBold ? FontWeights.Bold : FontWeights.Regular;
            line.Foreground = new SolidColorBrush(GetFontColor());
            line.No = res.No.ToString();
            line.Text = 表示文字の取得(res);
            line.Padding = new Thickness(0);
            line.Margin = new Thickness(0);

            if (KakikoManager.ContainsText(res))
            {
                line.BorderBrush = new SolidColorBrush(Colors.Red);
                line.BorderThickness = new Thickness(3);
            }
            // Added to a stack panel, so earlier entries move as new ones arrive or old ones are
            // removed.
            nlm.View.drawStack.Children.Add(line);
            // Layout runs right after the row joins the stack, so its size is settled before the
            // animation reads its height; a row that throws is removed and never animated.
            try
            {
                line.UpdateLayout();
            }
            catch (Exception e)
            {
                Log.Debug(res);
                Log.Debug(e);
                line.Remove();
                return true;
            }
            行のアニメ開始(line);
            return true;
        }

        private void 行のアニメ開始(ResListItem line)
        {
            // Read after the layout in 行作成, so this must be called only after that step.
            double height = line.Height;
            Duration to1 = 100.ミリ秒().ToDuration();
            Duration to2 = SettingManager.NicoHeehaw.Niconico.List_MojiTime.ToDuration();
            // Grows from 0 to the measured height in 100 ms, then holds that height for the list
            // display time before deletion.
            var da1 = new DoubleAnimation { From = 0, To = height, Duration = to1, };
            var da2 = new DoubleAnimation { From = height, To = height, Duration = to2 };
            // The second animation starts only after the first ends, so a row is deleted after 100
            // ms plus the list display time.
            line.AnimationAndDelete(FrameworkElement.HeightProperty, da1, da2);
        }

        private string 表示文字の取得(Bbs.BbsResItem res)
        {
            string text = res.Text;
            if (ModeOne)
            {
                // Example: "abc\r\ndef" becomes "abcdef" before trimming.
                text = text.Replace("\r\n", "");
                return text.TrimSpace();
            }
            else
                return text.TrimEnter();
        }

        #endregion
        public Color GetFontColor()
        {
            return Extensions.GetRandomColor();
        }
    }
    public class LineOne : LineMulti
    {
        public LineOne(NicoLiveModule n) : base(n)
        {
            // Set after the base constructor runs; it is read only when each comment is shown, so
            // it applies to every comment.
            this.ModeOne = true;
        }
    }
}
