/*
 * An editor for a title format string. The Text property and the txtText box are kept in step: a
 * change to Text raises a bubbling TextChanged routed event, which the control itself handles by
 * copying Text into the box, and edits in the box are written back to Text. One button resets Text
 * to the default title format held in SettingManager.
 */
using System.Windows.Controls;
using System.Windows;
using NicoHeehaw.Framework.Manager;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// InputTitleFmt.xaml の相互作用ロジック
    /// </summary>
    public partial class InputTitleFmt : UserControl
    {
        #region 依存プロパティ
        #region Text
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(InputTitleFmt),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTextChanged)));

        public event RoutedPropertyChangedEventHandler<string> TextChanged
        {
            add { this.AddHandler(TextChangedEvent, value); }
            remove { this.RemoveHandler(TextChangedEvent, value); }
        }
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>), typeof(InputTitleFmt));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion
        #endregion

        public InputTitleFmt()
        {
            InitializeComponent();

            TextChanged += new RoutedPropertyChangedEventHandler<string>(InputTitleFmt_TextChanged);

            // The default "" never raises a change, so the box is filled once directly.
            UpdateText();
        }

        #region 依存プロパティのイベント
        private void InputTitleFmt_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            UpdateText();
        }
        private void UpdateText()
        {
            txtText.Text = Text;
        }

        //    プロパティごとのイベント
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // obj is the InputTitleFmt whose Text changed; its old and new strings are forwarded
            // as a routed event.
            InputTitleFmt sender = (InputTitleFmt)obj;
            RoutedPropertyChangedEventArgs<string> e =
                new RoutedPropertyChangedEventArgs<string>((string)args.OldValue, (string)args.NewValue, TextChangedEvent);
            sender.OnTextChanged(e);
        }
        protected virtual void OnTextChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            this.RaiseEvent(args);
        }
        #endregion


        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Assigning Text goes through the property callback, so the box shows the default
            // format immediately.
            Text = SettingManager.NicoHeehaw.Niconico.TitleFmtDefault;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits flow box → Text → TextChanged → box; the cycle ends because the value written
            // back equals the one already held, which raises no change.
            Text = txtText.Text;
        }
    }
}
