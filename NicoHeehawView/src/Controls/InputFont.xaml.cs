/*
 * A user control that holds a font choice as three bindable dependency properties (family name,
 * size and bold) and shows it on a sample label. Each property's change callback turns the old and
 * new values into a bubbling routed event. The control subscribes to its own three events in the
 * constructor, so every change reaches UpdateSample, and parent elements can handle the same
 * events. The change button opens a Windows Forms font dialog that starts from the current values
 * and writes the chosen family, size and boldness back on OK.
 */
using System.Windows.Controls;
using System.Windows;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// InputFont.xaml の相互作用ロジック
    /// </summary>
    public partial class InputFont : UserControl
    {
        #region 依存プロパティ
        #region FontSize
        /// <summary>
        /// FontSize is a float to match the Windows Forms font size used by the dialog.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(float), typeof(InputFont),
            new FrameworkPropertyMetadata(20f, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnFontSizeChanged)));

        /// <summary>
        /// Handlers added here go through AddHandler with FontSizeChangedEvent, so they receive the
        /// routed args built in OnFontSizeChanged.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<float> FontSizeChanged
        {
            add { this.AddHandler(FontSizeChangedEvent, value); }
            remove { this.RemoveHandler(FontSizeChangedEvent, value); }
        }
        /// <summary>
        /// Bubble routing lets handlers on ancestor elements see the change after the control's own
        /// handler.
        /// </summary>
        public static readonly RoutedEvent FontSizeChangedEvent = EventManager.RegisterRoutedEvent(
            "FontSizeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<float>), typeof(InputFont));

        /// <summary>
        /// WPF bindings and XAML call SetValue directly and skip this wrapper, so any reaction to a
        /// change has to live in the property callback and not in this setter.
        /// </summary>
        public float FontSize
        {
            get { return (float)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        #endregion
        #region FontFamilyName
        /// <summary>
        /// The default name is used as it stands, both for the WPF sample and as the dialog's
        /// starting font.
        /// </summary>
        public static readonly DependencyProperty FontFamilyNameProperty =
            DependencyProperty.Register("FontFamilyName", typeof(string), typeof(InputFont),
            new FrameworkPropertyMetadata("ＭＳ ゴシック", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnFontFamilyNameChanged)));

        public event RoutedPropertyChangedEventHandler<string> FontFamilyNameChanged
        {
            add { this.AddHandler(FontFamilyNameChangedEvent, value); }
            remove { this.RemoveHandler(FontFamilyNameChangedEvent, value); }
        }
        public static readonly RoutedEvent FontFamilyNameChangedEvent = EventManager.RegisterRoutedEvent(
            "FontFamilyNameChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(InputFont));

        /// <summary>
        /// The value can be any string; UpdateSample builds a FontFamily from it without checking
        /// it.
        /// </summary>
        public string FontFamilyName
        {
            get { return (string)GetValue(FontFamilyNameProperty); }
            set { SetValue(FontFamilyNameProperty, value); }
        }
        
        #endregion
        #region FontBold
        /// <summary>
        /// With the default of true, the sample and the dialog start out bold.
        /// </summary>
        public static readonly DependencyProperty FontBoldProperty =
            DependencyProperty.Register("FontBold", typeof(bool), typeof(InputFont),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnFontBoldChanged)));

        public event RoutedPropertyChangedEventHandler<bool> FontBoldChanged
        {
            add { this.AddHandler(FontBoldChangedEvent, value); }
            remove { this.RemoveHandler(FontBoldChangedEvent, value); }
        }
        public static readonly RoutedEvent FontBoldChangedEvent = EventManager.RegisterRoutedEvent(
            "FontBoldChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>), typeof(InputFont));

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue, like the other two.
        /// </summary>
        public bool FontBold
        {
            get { return (bool)GetValue(FontBoldProperty); }
            set { SetValue(FontBoldProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// フォントスタイル
        /// </summary>
        FontStyle FontStyle
        {
            get;
            set;
        }
        /// <summary>
        /// フォント幅
        /// </summary>
        FontStretch FontStretch
        {
            get;
            set;
        }
        /// <summary>
        /// フォント
        /// </summary>
        System.Windows.Media.FontFamily FontFamily
        {
            get;
            set;
        }

        public InputFont()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent because UpdateSample writes to
            // lblSample, which exists only once the XAML has loaded.
            FontFamilyNameChanged += new RoutedPropertyChangedEventHandler<string>(InputFont_FontFamilyNameChanged);
            FontSizeChanged += new RoutedPropertyChangedEventHandler<float>(InputFont_FontSizeChanged);
            FontBoldChanged += new RoutedPropertyChangedEventHandler<bool>(InputFont_FontBoldChanged);

            // The sample label is set from the defaults here, because the property callbacks do
            // not fire for default values.
            UpdateSample();
        }

        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms dialog is used from WPF, so the current values are turned into a
            // System.Drawing.Font to start it.
            using (System.Windows.Forms.FontDialog fm = new System.Windows.Forms.FontDialog())
            {
                // The float is passed unchanged as the size of the System.Drawing.Font, and that
                // constructor takes it as a point size.
                System.Drawing.Font init = 
                    new System.Drawing.Font(FontFamilyName, FontSize, FontBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular);
                fm.Font = init;      //初期表示
                // The dialog only offers sizes from 9 to 72, so a value picked here always falls
                // in that range.
                fm.MaxSize = 72;     //有効域
                fm.MinSize = 9;
                fm.FontMustExist = true;    //存在しないフォントはエラー
                fm.ShowColor = false;       //装飾
                fm.ShowEffects = true;
                fm.ShowHelp = true;          //機能
                fm.ShowApply = true;
                fm.ScriptsOnly = true;      //表示域
                fm.FixedPitchOnly = false;

                // ShowDialog blocks until the user closes the dialog, so the result can be checked
                // right after it.
                System.Windows.Forms.DialogResult ret = fm.ShowDialog();
                // Only OK commits a choice. Cancel leaves all three properties unchanged.
                if (ret == System.Windows.Forms.DialogResult.OK)
                {
                    // Each assignment raises its own change event, so the sample is updated up to
                    // three times, once after each value.
                    FontFamilyName = fm.Font.FontFamily.Name;
                    FontSize = fm.Font.Size;
                    // Only family, size and boldness are kept, so italic or effects chosen in the
                    // dialog are dropped.
                    FontBold = fm.Font.Bold;
                }
                // The starting font is disposed by hand because the using block disposes only the
                // dialog.
                init.Dispose();
            }
        }

        #region イベント関連
        /// <summary>
        /// The event arguments are ignored; the whole sample is rebuilt from the current property
        /// values.
        /// </summary>
        private void InputFont_FontSizeChanged(object sender, RoutedPropertyChangedEventArgs<float> e)
        {
            UpdateSample();
        }
        private void InputFont_FontFamilyNameChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            UpdateSample();
        }
        private void InputFont_FontBoldChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            UpdateSample();
        }
        #endregion
        #region 依存プロパティのイベント
        /// <summary>
        /// The sample is updated from all three properties together, so any single change refreshes
        /// the whole preview.
        /// </summary>
        private void UpdateSample()
        {
            // A new FontFamily is built from the name on every update, so the sample always
            // matches FontFamilyName.
            lblSample.FontFamily = new System.Windows.Media.FontFamily(FontFamilyName);
            // The float size is widened to the double that the WPF FontSize expects.
            lblSample.FontSize = FontSize;
            // This uses Normal for not bold, the same weight as the FontWeights.Regular that the
            // flowing and list labels use.
            lblSample.FontWeight = FontBold ? FontWeights.Bold : FontWeights.Normal;
        }

        //    プロパティごとのイベント
        private static void OnFontSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The cast holds because this callback is registered only on InputFont's
            // FontSizeProperty.
            InputFont sender = (InputFont)obj;
            RoutedPropertyChangedEventArgs<float> e =
                new RoutedPropertyChangedEventArgs<float>((float)args.OldValue, (float)args.NewValue, FontSizeChangedEvent);
            // Going through the instance method lets a derived class change how the event is
            // raised.
            sender.OnFontSizeChanged(e);
        }
        protected virtual void OnFontSizeChanged(RoutedPropertyChangedEventArgs<float> args)
        {
            // RaiseEvent starts at this control, so InputFont_FontSizeChanged runs before any
            // handlers on its ancestors.
            this.RaiseEvent(args);
        }

        private static void OnFontFamilyNameChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The old and new values come boxed as objects and are cast to string for the typed
            // event arguments.
            InputFont sender = (InputFont)obj;
            RoutedPropertyChangedEventArgs<string> e =
                new RoutedPropertyChangedEventArgs<string>((string)args.OldValue, (string)args.NewValue, FontFamilyNameChangedEvent);
            sender.OnFontFamilyNameChanged(e);
        }
        protected virtual void OnFontFamilyNameChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            this.RaiseEvent(args);
        }

        private static void OnFontBoldChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InputFont sender = (InputFont)obj;
            // The bool old and new values are unboxed for the typed event arguments, in the same
            // way as the other two properties.
            RoutedPropertyChangedEventArgs<bool> e =
                new RoutedPropertyChangedEventArgs<bool>((bool)args.OldValue, (bool)args.NewValue, FontBoldChangedEvent);
            sender.OnFontBoldChanged(e);
        }
        protected virtual void OnFontBoldChanged(RoutedPropertyChangedEventArgs<bool> args)
        {
            // Raising the event here sends it to the control's own handler and then bubbles it up
            // the element tree.
            this.RaiseEvent(args);
        }
        #endregion
    }
}
