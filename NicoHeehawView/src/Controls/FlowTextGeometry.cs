/*
 * Draws a text string as a filled and outlined shape for placement on a Canvas. When the element
 * is initialized, CreateText turns Content and the font settings into one Geometry, stores it, and
 * sizes the element to the text's bounds plus the stroke width. OnRender then fills that geometry
 * with Foreground and outlines it with Stroke. The font, content and stroke values are plain
 * properties read only in CreateText, so they must be set before initialization; changing them
 * afterwards does not alter what is drawn.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// アウトライン付きの文字用コントロール
    /// </summary>
    public class FlowTextGeometry : FrameworkElement
    {
        /// <summary>
        /// Cached text outline, null until CreateText runs in OnInitialized; OnRender draws
        /// whatever this holds.
        /// </summary>
        Geometry _textGeometry;     //表示対象Geometry

        /// <summary>
        /// 上端座標
        /// </summary>
        public double Top
        {
            // Reads and writes the Canvas.Top attached property, so it only affects position when
            // the parent panel is a Canvas.
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }
        /// <summary>
        /// 左端座標
        /// </summary>
        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }
        /// <summary>
        /// フォント
        /// </summary>
        public FontFamily FontFamily
        {
            get;
            set;
        }
        /// <summary>
        /// 文字サイズ
        /// </summary>
        public double FontSize
        {
            get;
            set;
        }
        /// <summary>
        /// フォントの色
        /// </summary>
        public Brush Foreground
        {
            get;
            set;
        }
        /// <summary>
        /// ストローク色
        /// </summary>
        public Brush Stroke
        {
            get;
            set;
        }
        /// <summary>
        /// ストローク幅
        /// </summary>
        public ushort StrokeThickness
        {
            get;
            set;
        }
        /// <summary>
        /// 文字列
        /// </summary>
        public string Content
        {
            get;
            set;
        }
        /// <summary>
        /// 太文字
        /// </summary>
        public bool Bold
        {
            get;
            set;
        }

       protected override void OnInitialized(EventArgs e)
        {
            CreateText();
            base.OnInitialized(e);
        }
        
        private void CreateText()
        {
            // The null check means the geometry is built only once, so later changes to Content,
            // font or Bold are not picked up.
            if(_textGeometry == null)
            {
                //必要な表示設定を作る

                //斜体は使わない
                FontStyle fontStyle = FontStyles.Normal;
                //太文字指定に従う
                FontWeight fontWeight = Bold ? FontWeights.Bold : FontWeights.Medium;

                //文字データを作る
                FormattedText ft;
                // The black brush is never seen: only the glyph outline is kept from this text,
                // and the fill comes from Foreground in OnRender.
                ft = new FormattedText(
                    Content,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface(FontFamily, fontStyle, fontWeight, FontStretches.Normal),
                    FontSize, Brushes.Black);

                //描画のためのGeometryを作る
                _textGeometry = ft.BuildGeometry(new Point(0, 0));

                //サイズを文字列に合わせる
                Width = _textGeometry.Bounds.Left + _textGeometry.Bounds.Width + StrokeThickness;
                // The size reaches from the origin to the far edge of the bounds plus the full
                // stroke width, leaving room for the half of the pen that lies outside the
                // outline; for bounds Left 2, Width 50 and StrokeThickness 3, Width becomes 55.
                Height = _textGeometry.Bounds.Top + _textGeometry.Bounds.Height + StrokeThickness;
            }

        }

        /// <summary>
        /// Fill and outline are drawn in a single call; with StrokeThickness 0 only the fill shows.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            //Geometry描画
            drawingContext.DrawGeometry(Foreground, new Pen(Stroke, StrokeThickness), _textGeometry);
        }

    }
}
