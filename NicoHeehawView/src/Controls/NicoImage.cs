/*
 * An Image that can be placed on a Canvas through Top and Left. Unlike FlowTextLabel, its Width
 * and Height read and write the requested size directly. ActualWidth and ActualHeight throw when
 * reached through a NicoImage reference.
 */
using System;
using System.Windows.Controls;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// Imageに座標、大きさプロパティを再定義したコントロール
    /// </summary>
    public class NicoImage : Image
    {
        /// <summary>
        /// 上端座標
        /// </summary>
        public double Top
        {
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
        /// 横幅
        /// </summary>
        public new double Width
        {
            // Returns the requested width, which is NaN when none has been set, rather than the
            // rendered width.
            get { return base.Width; }
            set { base.Width = value; }
        }
        /// <summary>
        /// 縦幅
        /// </summary>
        public new double Height
        {
            get { return base.Height; }
            set { base.Height = value; }
        }

        #region Widthプロパティ、Heightプロパティの再定義対応
        public new double ActualWidth
        {
            get { throw new Exception(); }
        }
        public new double ActualHeight
        {
            get { throw new Exception(); }
        }
        #endregion
    }
}
