/*
 * Renders comments as text scrolling from right to left across the view. Flow chains three views,
 * and Run stops at the first that accepts a comment: FlowAA for multi-line ASCII art, then
 * BottomImage for image links, then FlowText for ordinary text. FlowAA slides art along the bottom
 * edge over a fixed ten seconds. FlowText picks the topmost row whose last label has fully entered
 * the view and scrolls a one-line label there. Both add a label to drawCanvas, force a layout pass
 * to learn its size, and only then start the animation.
 */
using NicoHeehaw.Framework;
using NicoHeehaw.Framework.Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using NicoHeehaw.View.Controls;

namespace NicoHeehaw.View.Niconico.ResView
{
    /// <summary>
    /// 横流しの表示を行う
    /// </summary>
    public class Flow : IResView
    {
        public Flow(NicoLiveModule n)
        {
            this.FlowAA = new FlowAA(n);
            this.FlowText = new FlowText(n);
            this.BottomImage = new BottomImage(n);
        }

        #region IModule メンバー

        public void Load()
        {
            this.FlowAA.Load();
            this.BottomImage.Load();
            this.FlowText.Load();
        }
        public void Unload()
        {
            this.FlowAA.Unload();
            this.BottomImage.Unload();
            this.FlowText.Unload();
        }
        #endregion
        #region Run

        /// <summary>
        /// Order matters: art that also holds an image link is shown as art, and FlowText sees only
        /// what the other two declined. A false result means every row was busy.
        /// </summary>
        public new bool Run(Bbs.BbsResItem res)
        {
            return this.FlowAA.Run(res) || this.BottomImage.Run(res) || this.FlowText.Run(res);
        }
        FlowAA FlowAA;
        BottomImage BottomImage;
        FlowText FlowText;
        #endregion
    }

    /// <summary>
    /// フロー流しのAA表示
    /// </summary>
    public class FlowAA : IResView
    {
        NicoLiveModule nlm;

        public FlowAA(NicoLiveModule n)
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

        public new bool Run(Bbs.BbsResItem item)
        {
            return AA判定(item) && AA作成(item);
        }

        #endregion

        #region AA判定

        /// <summary>
        /// Needs the setting on, at least one CRLF line break, and one of the listed slash or
        /// box-drawing characters or a space, ideographic space, space run.
        /// </summary>
        private bool AA判定(Bbs.BbsResItem res)
        {
            return SettingManager.NicoHeehaw.Niconico.Overflow_AAEnable
                && res.Text.Contains("\r\n")
                && (res.Text.Contains("／") || res.Text.Contains("＼") || res.Text.Contains("└") || res.Text.Contains("┘") || res.Text.Contains(" \u3000 "));
        }

        #endregion

        #region AA作成

        private bool AA作成(Bbs.BbsResItem res)
        {
            var flowAA = new FlowTextLabel();
            flowAA.Content = AAparseText(res.Text);
            // Starts at the bottom-right corner, outside the visible area, until its height is
            // known.
            flowAA.Left = nlm.View.Width;
            flowAA.Top = nlm.View.Height;
            flowAA.FontFamily = new FontFamily(SettingManager.NicoHeehaw.Niconico.Overflow_FontFamily);
            flowAA.FontSize = SettingManager.NicoHeehaw.Niconico.Overflow_FontSize;
            flowAA.FontWeight = SettingManager.NicoHeehaw.Niconico.Overflow_FontBold ? FontWeights.Bold : FontWeights.Regular;
            flowAA.Foreground = new SolidColorBrush(GetFontColor());
            nlm.View.drawCanvas.Children.Add(flowAA);
            // UpdateLayout measures the label so its Height and Width are valid; if it throws, the
            // label is removed but true is still returned, so no other view takes the comment.
            try
            {
                flowAA.UpdateLayout();
            }
            catch (Exception e)
            {
                Log.Debug(res);
                Log.Debug(e);
                flowAA.Remove();
                return true;
            }
            // Raises the label by its own height so its bottom edge rests on the bottom of the
            // view.
            flowAA.Top -= flowAA.Height;
            AAアニメーション(flowAA);
            return true;
        }

        private void AAアニメーション(FlowTextLabel flowAA)
        {
            // The duration is a fixed 10 s while the distance is the view width plus the art
            // width, so wider art moves faster.
            var da = new DoubleAnimation { From = nlm.View.Width, To = -flowAA.Width, Duration = 10.秒().ToDuration() };
            flowAA.AnimationAndDelete(Canvas.LeftProperty, da);
        }

        private string AAparseText(string text)
        {
            // &amp; is decoded after &lt; and &gt;, so "&amp;lt;" becomes "&lt;" and is not
            // decoded twice.
            text = text.Replace("&lt;", "<");
            text = text.Replace("&gt;", ">");
            text = text.Replace("&amp;", "&");
            text = text.Replace("&quot;", "\"");
            // Runs after entity decoding, so "&lt;br&gt;" also becomes "<br>" and then a line
            // break.
            text = text.Replace("<br>", "\r\n");
            return text;
        }

        #endregion
        /// <summary>
        /// A random colour for each comment.
        /// </summary>
        public Color GetFontColor()
        {
            return Extensions.GetRandomColor();
        }
    }

    /// <summary>
    /// フロー流しの文字表示を行います。
    /// </summary>
    public class FlowText : IResView
    {
        NicoLiveModule nlm;

        public FlowText(NicoLiveModule n)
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

        public new bool Run(Bbs.BbsResItem res)
        {
            return ラベル表示(res);
        }

        #endregion

        #region ラベル表示

        /// <summary>
        /// Holds the most recent label for each row; nlm.RowMax must not exceed its 400 slots.
        /// </summary>
        FlowTextLabel[] flowLasted = new FlowTextLabel[400];
        private bool ラベル表示(Bbs.BbsResItem res)
        {
            int row = -1;
            // 上の行から順に、新しいコメントを流せる行を探す
            for (int i = 0; i < nlm.RowMax; i++)
            {
                FlowTextLabel fl = this.flowLasted[i];
                // A row is free when it is empty or its last label's right edge is at or left of
                // the view's right edge. Example: view width 800 with a last label at Left 600 and
                // Width 150 gives 750, so the row is free.
                if (fl == null || nlm.View.Width >= fl.Left + fl.Width)
                {
                    row = i;
                    break;
                }
            }
            if (row == -1)
                return false;

            FlowTextLabel former = this.flowLasted[row];
            FlowTextLabel label = new FlowTextLabel();
            // Parked above the view while layout measures it.
            label.Top = -nlm.Setting.Overflow_FontSize - 30;
            label.Left = 0;
            label.FontFamily = new FontFamily(SettingManager.NicoHeehaw.Niconico.Overflow_FontFamily);
            label.FontSize = (int)SettingManager.NicoHeehaw.Niconico.Overflow_FontSize;
            label.FontWeight = SettingManager.NicoHeehaw.Niconico.Overflow_FontBold ? FontWeights.Bold : FontWeights.Regular;
            label.Foreground = new SolidColorBrush(GetFontColor());
            label.Content = ラベルparseText(res.Text);
            // A red 3 px border marks comments for which KakikoManager.ContainsText returns true.
            if (KakikoManager.ContainsText(res))
            {
                label.BorderBrush = new SolidColorBrush(Colors.Red);
                label.BorderThickness = new Thickness(3);
            }
            nlm.View.drawCanvas.Children.Add(label);
            // As in FlowAA, a layout failure removes the label and still returns true.
            try
            {
                label.UpdateLayout();
            }
            catch (Exception e)
            {
                Log.Debug(res);
                Log.Debug(e);
                label.Remove();
                return true;
            }
            double left = 0;
            // Rows are one font size apart: size 24 puts row 3 at top 72.
            double top = row * nlm.Setting.Overflow_FontSize;
            if (former != null)
            {
                left = former.Left + former.Width;
            }
            if (left < nlm.View.Width)
            {
                left = nlm.View.Width;
            }
            label.Left = left;
            label.Top = top;
            ラベルのアニメ開始(label);
            // Recorded after placement so the next row search tests this label's edge.
            flowLasted[row] = label;
            return true;
        }

        private void ラベルのアニメ開始(FlowTextLabel flowText)
        {
            // Every label crosses in the configured Overflow_MojiTime whatever its width.
            var da = new DoubleAnimation { From = nlm.View.Width, To = -flowText.Width, Duration = SettingManager.NicoHeehaw.Niconico.Overflow_MojiTime.ToDuration() };
            flowText.AnimationAndDelete(Canvas.LeftProperty, da);
        }

        private string ラベルparseText(string text)
        {
            // Strips reply anchors written in half- or full-width digits, with an optional range.
            // Example: ">>5-8 hello" becomes " hello", which TrimSpace then reduces to "hello".
            text = text.RegReplace(@"[>＞]+[0-9０-９]+([\-ー][0-9０-９]+)?", "");
            text = text.Replace("\r\n", "");
            text = text.TrimSpace();
            // Keeps only the first Overflow_Mojisuu characters, e.g. 10 of a 15-character text.
            if (SettingManager.NicoHeehaw.Niconico.Overflow_Mojisuu < text.Length)
                text = text.Substring(0, SettingManager.NicoHeehaw.Niconico.Overflow_Mojisuu);
            return text;
        }

        #endregion
        public Color GetFontColor()
        {
            return Extensions.GetRandomColor();
        }
    }
}
