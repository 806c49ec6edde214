/*
 * A numeric input box that shows a decimal Value in the unit chosen by Type and turns typed
 * integers back into Value. For 秒 the stored value is in thousandths of what is shown, and for
 * パーセント it is a fraction of what is shown; for the other types it is shown as stored. Changes to
 * Value and Type go out as bubbling routed events, and the control listens to its own events to
 * refresh the text box and the unit label. Typing in txtValue parses the text and sets Value,
 * which raises ValueChanged and rewrites the text in normalized form.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace NicoHeehaw.View.Controls
{
    /// <summary>
    /// InputCommon.xaml の相互作用ロジック
    /// </summary>
    public partial class InputCommon : UserControl
    {
        #region 依存プロパティ
        #region Value
        /// <summary>
        /// Defaults to 0 and binds two-way unless a binding says otherwise, so text typed here
        /// flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(decimal), typeof(InputCommon),
            new FrameworkPropertyMetadata(new decimal(0), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnValueChanged)));

        public event RoutedPropertyChangedEventHandler<decimal> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>), typeof(InputCommon));

        public decimal Value
        {
            get { return (decimal)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Defaults to 秒, so a control with no Type set treats Value as thousandths of the number
        /// shown.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(InputCommonType), typeof(InputCommon),
            new FrameworkPropertyMetadata(InputCommonType.秒, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnTypeChanged)));

        public event RoutedPropertyChangedEventHandler<InputCommonType> TypeChanged
        {
            add { this.AddHandler(TypeChangedEvent, value); }
            remove { this.RemoveHandler(TypeChangedEvent, value); }
        }
        public static readonly RoutedEvent TypeChangedEvent = EventManager.RegisterRoutedEvent(
            "TypeChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<InputCommonType>), typeof(InputCommon));

        public InputCommonType Type
        {
            get { return (InputCommonType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }
        #endregion
        #endregion

        #region イベント関連
        /// <summary>
        /// プロパティー変更ハンドラメソッド
        /// </summary>
        private void InputCommon_ValueChanged(object sender, RoutedPropertyChangedEventArgs<decimal> e)
        {
            // The display is truncated to an integer: with Value 1500 and 秒, 1500 / 1000 = 1.5
            // shows as "1"; with Value 0.255 and パーセント, 25.5 shows as "25".
            switch (Type)
            {
                case InputCommonType.秒:
                    txtValue.Text = ((int)(Value / 1000)).ToString();
                    break;
                case InputCommonType.パーセント:
                    txtValue.Text = ((int)(Value * 100)).ToString();
                    break;
                case InputCommonType.ミリ秒:
                case InputCommonType.文字:
                default:
                    txtValue.Text = Value.ToString();
                    break;
            }
        }

        private void InputCommon_TypeChanged(object sender, RoutedPropertyChangedEventArgs<InputCommonType> e)
        {
            // Any Type value outside the four listed throws instead of leaving the label stale.
            switch (Type)
            {
                case InputCommonType.秒:
                    lblType.Text = "秒";
                    break;
                case InputCommonType.ミリ秒:
                    lblType.Text = "ミリ秒";
                    break;
                case InputCommonType.パーセント:
                    lblType.Text = "％";
                    break;
                case InputCommonType.文字:
                    lblType.Text = "文字";
                    break;
                default:
                    throw new Exception();
            }
            // The same Value must be reformatted for the new unit; the handler ignores its
            // arguments, so null is passed.
            InputCommon_ValueChanged(null, null);
        }
        #endregion
        public InputCommon()
        {
            InitializeComponent();

            // Property callbacks fire only on a change, and the default values never change, so
            // each handler is also called once directly to fill the text box and the unit label.
            ValueChanged += new RoutedPropertyChangedEventHandler<decimal>(InputCommon_ValueChanged);
            InputCommon_ValueChanged(null, null);
            TypeChanged += new RoutedPropertyChangedEventHandler<InputCommonType>(InputCommon_TypeChanged);
            InputCommon_TypeChanged(null, null);

            //UIの操作
            txtValue.TextChanged += new TextChangedEventHandler(txtValue_TextChanged);
        }

        /// <summary>
        /// Text that is not an integer, such as "", "-" or "1.5", is ignored and Value is kept.
        /// With 秒, "3" gives 3000; with パーセント, "25" gives 0.25. Setting Value rewrites the text,
        /// for example "03" becomes "3", and the resulting second TextChanged sets an equal Value,
        /// which raises no further change.
        /// </summary>
        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value = 0;
            if(int.TryParse(txtValue.Text, out value))
            {
                switch (Type)
                {
                    case InputCommonType.秒:
                        Value = (decimal)value * 1000;
                        break;
                    case InputCommonType.パーセント:
                        Value = (decimal)value / 100;
                        break;
                    case InputCommonType.ミリ秒:
                    case InputCommonType.文字:
                    default:
                        Value = value;
                        break;
                }
            }
        }

        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // obj is the InputCommon whose Value changed, because the property is registered for
            // this type.
            InputCommon sender = (InputCommon)obj;
            RoutedPropertyChangedEventArgs<decimal> e =
                new RoutedPropertyChangedEventArgs<decimal>((decimal)args.OldValue, (decimal)args.NewValue, ValueChangedEvent);
            sender.OnValueChanged(e);
        }
        /// <summary>
        /// Subclasses that override this without calling it suppress ValueChanged, and with it the
        /// control's own text refresh.
        /// </summary>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<decimal> args)
        {
            this.RaiseEvent(args);
        }

        private static void OnTypeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            InputCommon sender = (InputCommon)obj;
            RoutedPropertyChangedEventArgs<InputCommonType> e =
                new RoutedPropertyChangedEventArgs<InputCommonType>((InputCommonType)args.OldValue, (InputCommonType)args.NewValue, TypeChangedEvent);
            // Wraps the old and new Type in a routed event so that parent elements can also handle
            // TypeChanged.
            sender.OnTypeChanged(e);
        }
        protected virtual void OnTypeChanged(RoutedPropertyChangedEventArgs<InputCommonType> args)
        {
            this.RaiseEvent(args);
        }
    }
}
