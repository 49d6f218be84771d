/*
 * Code-behind for the change-password window: once loaded, it takes its view model from the
 * DataContext, hands itself to that view model and puts the caret at the end of the old-password
 * box. Pressing Return anywhere in the window runs the view model's confirm action.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.More;


namespace DravaLio.WinPos.Views.More
{
    /// <summary>
    /// 用户更改密码菜单界面
    /// </summary>
    public partial class ChangePwdWindow
    {
        ChangePwdWindowViewModel _viewModel;

        public ChangePwdWindow()
        {
            InitializeComponent();
            KeyUp += ChangePwdWindow_KeyUp;
            Loaded += ChangePwdWindow_Loaded;
        }

        private void ChangePwdWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Uses the view model captured in the Loaded handler.
                _viewModel.ExecuteSure();
            }
        }

        private void ChangePwdWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as ChangePwdWindowViewModel;
            _viewModel.SetView(this);
            OldPwdTextBox.FocusEnd();
        }
    }
}
