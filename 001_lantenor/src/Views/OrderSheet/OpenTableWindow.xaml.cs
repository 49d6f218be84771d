/*
 * A dialog for opening a book table with a count box, backed by OpenTableWindowViewModel from
 * DataContext. On Loaded the table and the new-open flag go to the view model before
 * AfterViewLoadedInit. When enabled, on-screen keyboard handlers are attached, and then the count
 * box gets focus. Releasing Enter anywhere in the window calls ExecuteSure.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;
using DravaLio.WinPos.Controls;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     OpenTableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenTableWindow : BaseWindow
    {
        private readonly BookTableModel _selectedBookTableModel;
        private readonly bool _isOpenNew;
        OpenTableWindowViewModel _viewModel;

        public OpenTableWindow(BookTableModel selectedBookTableModel, bool isOpenNew)
        {
            InitializeComponent();
            _selectedBookTableModel = selectedBookTableModel;
            _isOpenNew = isOpenNew;
            KeyUp += OpenTableWindowWindow_KeyUp;
            Loaded += OpenTableWindow_Loaded;
        }

        private void OpenTableWindowWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _viewModel.ExecuteSure();
        }

        private void OpenTableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as OpenTableWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.SelectedBookTableModel = _selectedBookTableModel;
            _viewModel.IsOpenNew = _isOpenNew;
            _viewModel.AfterViewLoadedInit();
            SubKeyBoardEvents();
            CountTextBox.FocusEnd();
        }

        private void CountTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the main-row and numeric-pad digit keys reach the box; every other key, Return
            // and Backspace included, is marked handled. Handling Return's KeyDown here does not
            // stop the window's KeyUp, so Enter still confirms.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            //只能输入数字
            if ((e.Key >= Key.D0 && e.Key <= Key.D9))
            {
                e.Handled = false;
                return;
            }
            else
            {
                e.Handled = true;
                return;
            }
        }

        private void SubKeyBoardEvents()
        {
            var utils = IocManager.Instance.Resolve<CommUtils>();
            // With AutoPopKeyboard off, no handlers are attached. Otherwise the keyboard shows on
            // focus and on mouse press, which covers tapping a box that already has focus, and
            // hides when focus leaves.
            if (utils.AutoPopKeyboard)
            {
                CountTextBox.LostFocus += (c, e) =>
                {
                    utils.HideKeyboard();
                };

                CountTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, position: "CenterBottom");

                };

                CountTextBox.GotFocus += (sender, e) =>
                {
                    utils.ShowKeyboard(sender as FrameworkElement, position: "CenterBottom");
                };
            }
        }
    }
}
