/*
 * Code-behind for the login window. Pressing Return anywhere in the window submits the login
 * through the view model. Once loaded, it binds the view model, runs its setup and hooks the
 * on-screen keyboard to both input boxes when that option is on. Finally it puts the caret at the
 * end of the user id box.
 */
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.ViewModel.Login;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.Login
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow
    {
        #region 字段 

        private LoginWindowViewModel _viewModel;

        #endregion

        public LoginWindow()
        {
            InitializeComponent();

            Loaded += LoginPage_Loaded;

            KeyUp += LoginPage_KeyUp;
        }

        private void LoginPage_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp bubbles up from the child controls, so Return pressed inside either text box
            // reaches this check.
            if (e.Key == Key.Return)
            {
                _viewModel.ExecuteSure();
            }
        }

        private void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as LoginWindowViewModel;

            _viewModel.SetView(this);

            _viewModel.AfterViewLoadedInit();

            // The keyboard hooks are attached here rather than in the constructor because the
            // shared utility is looked up only once the window has loaded.
            SubKeyBoardEvents();

            UidTextBox.FocusEnd();
        }

        private void SubKeyBoardEvents()
        {
            // CommUtils comes from the ABP IoC container, and the AutoPopKeyboard setting it
            // exposes decides whether any keyboard hooks are added.
            CommUtils utils = IocManager.Instance.Resolve<CommUtils>();
            if (utils.AutoPopKeyboard)
            {
                // The same three handlers go on both boxes: the keyboard hides when a box loses
                // focus and shows on focus or mouse press.
                UidTextBox.LostFocus += (c, e) =>
                {
                    utils.HideKeyboard();
                };

                // The mouse press handler reopens the keyboard for a box that already has focus,
                // because GotFocus does not fire again in that case.
                UidTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, "CenterBottom", 0d, 0d);
                };

                UidTextBox.GotFocus += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, "CenterBottom", 0d, 0d);
                };

                PwdTextBox.LostFocus += (c, e) =>
                {
                    utils.HideKeyboard();
                };

                PwdTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, "CenterBottom", 0d, 0d);
                };

                PwdTextBox.GotFocus += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, "CenterBottom", 0d, 0d);
                };
            }
        }

    }
}
