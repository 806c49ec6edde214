/*
 * A settings window. Create pairs it with a SettingViewModel, sets that as the DataContext, and
 * routes Loaded to the view model's OnLoaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using NicoHeehaw.ViewModel;

namespace NicoHeehaw.View
{
    using NicoHeehaw.Framework.Manager;
    using NicoHeehaw.Framework.Manager.Setting;
    using NicoHeehaw.Framework.Utility;
    using NicoHeehaw.ViewModel.IView;

    /// <summary>
    /// Interaktionslogik für SettingView.xaml
    /// </summary>
    public partial class SettingView : Window, ISettingView
    {
        public static SettingView Create()
        {
            var view = new SettingView();
            var vm = new SettingViewModel(view);
            view.Loaded += vm.OnLoaded;
            view.DataContext = vm;

            return  view;
        }

        /// <summary>
        /// Public, unlike NiconicoView's constructor, so a window built directly has no view model
        /// until one is assigned.
        /// </summary>
        public SettingView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared with new, so it runs only when called through a SettingView-typed reference,
        /// and it simply forwards to Window.Close.
        /// </summary>
        public new void Close()
        {
            base.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
