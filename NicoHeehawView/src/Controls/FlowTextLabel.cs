/*
 * A Label that can be placed on a Canvas through Top and Left. Its Width and Height hide the base
 * members: reading them returns the rendered size, while writing them sets the requested size.
 * ActualWidth and ActualHeight throw when reached through a FlowTextLabel reference.
 */
using System;
using System.Windows.Controls;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// Labelに座標、大きさプロパティを再定義したコントロール
    /// </summary>
    public class FlowTextLabel : Label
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
            // Returns the laid-out width, which is 0 before the first layout pass, not the value
            // that was last assigned.
            get { return base.ActualWidth; }
            set { base.Width = value; }
        }
        /// <summary>
        /// 縦幅
        /// </summary>
        public new double Height
        {
            get { return base.ActualHeight; }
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
