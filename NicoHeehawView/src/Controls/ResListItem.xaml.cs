/*
 * One list row showing a number in lblNo and a text in lblText. Each of the No and Text properties
 * raises a bubbling routed event on change, and the control handles its own events to copy the new
 * value into the matching label. The constructor copies the defaults once because they never raise
 * a change. It also offers Canvas positioning, Width and Height that read the rendered size,
 * throwing ActualWidth and ActualHeight, and a write-only Foreground that colours both labels.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// ResListItem.xaml の相互作用ロジック
    /// </summary>
    public partial class ResListItem : UserControl
    {
        #region 依存関係プロパティ
        #region No
        /// <summary>
        /// A string defaulting to "", bound two-way by default and shown as-is in lblNo.
        /// </summary>
        public static readonly DependencyProperty NoProperty =
            DependencyProperty.Register("No", typeof(string), typeof(ResListItem),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnNoChanged)));

        public event RoutedPropertyChangedEventHandler<string> NoChanged
        {
            add { this.AddHandler(NoChangedEvent, value); }
            remove { this.RemoveHandler(NoChangedEvent, value); }
        }
        public static readonly RoutedEvent NoChangedEvent = EventManager.RegisterRoutedEvent(
            "NoChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(ResListItem));

        public string No
        {
            get { return (string)GetValue(NoProperty); }
            set { SetValue(NoProperty, value); }
        }
        #endregion
        #region Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ResListItem),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTextChanged)));

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { this.AddHandler(TextChangedEvent, value); }
            remove { this.RemoveHandler(TextChangedEvent, value); }
        }
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(ResListItem));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion
        #endregion
        #region Widthプロパティ、Heightプロパティの再定義対応
        /// <summary>
        /// Reached through a ResListItem reference this throws; through a base-type reference the
        /// real size is still returned, which is how Width and Height below read it.
        /// </summary>
        public new double ActualWidth
        {
            get { throw new Exception(); }
        }
        public new double ActualHeight
        {
            get { throw new Exception(); }
        }
        #endregion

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
            // Returns the laid-out width, which is 0 before layout, not the value last assigned.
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
        /// <summary>
        /// 文字色
        /// </summary>
        public new System.Windows.Media.Brush Foreground
        {
            // Writes go straight to both labels and do not change the control's own inherited
            // Foreground property, so other children keep their colour.
            set
            {
                lblNo.Foreground = value;
                lblText.Foreground = value;
            }
        }

        public ResListItem()
        {
            InitializeComponent();

            // Subscribed before the first update, so every later change to No or Text reaches its
            // label.
            NoChanged += new RoutedPropertyChangedEventHandler<string>(ResListItem_NoChanged);
            TextChanged += new RoutedPropertyChangedEventHandler<string>(ResListItem_TextChanged);

            // The "" defaults raise no change event, so both labels are filled once here.
            UpdateNo();
            UpdateText();
        }

        #region 依存プロパティのイベント
        private void ResListItem_NoChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            UpdateNo();
        }
        private void UpdateNo()
        {
            lblNo.Content = No;
        }

        private void ResListItem_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            UpdateText();
        }
        private void UpdateText()
        {
            lblText.Content = Text;
        }

        //    プロパティごとのイベント
        private static void OnNoChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // obj is the ResListItem whose No changed; old and new values are forwarded as
            // NoChanged.
            ResListItem sender = (ResListItem)obj;
            RoutedPropertyChangedEventArgs<string> e =
                new RoutedPropertyChangedEventArgs<string>((string)args.OldValue, (string)args.NewValue, NoChangedEvent);
            sender.OnNoChanged(e);
        }
        protected virtual void OnNoChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            // The event bubbles, so parent elements also receive NoChanged after this control
            // updates its label.
            this.RaiseEvent(args);
        }

        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ResListItem sender = (ResListItem)obj;
            RoutedPropertyChangedEventArgs<string> e =
                new RoutedPropertyChangedEventArgs<string>((string)args.OldValue, (string)args.NewValue, TextChangedEvent);
            // Same path as No: the routed TextChanged reaches ResListItem_TextChanged, which
            // copies Text into lblText.
            sender.OnTextChanged(e);
        }
        protected virtual void OnTextChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            this.RaiseEvent(args);
        }
        #endregion
    }
}
