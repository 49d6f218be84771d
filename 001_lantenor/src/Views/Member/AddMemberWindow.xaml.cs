/*
 * Code-behind for the add-member window. Pressing Return anywhere in the window submits the form
 * through the view model. Once loaded, the window binds its view model, runs its setup and puts
 * the caret at the end of the card name field.
 */
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Member;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;

namespace DravaLio.WinPos.Views.Member
{
    /// <summary>
    /// AddMemberWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddMemberWindow
    {
        #region InitProperty

        private AddMemberWindowViewModel _viewModel;

        #endregion

        public AddMemberWindow()
        {
            InitializeComponent();

            KeyUp += AddMemberWindowWindow_KeyUp;

            Loaded += AddMemberWindow_Loaded;
        }

        private void AddMemberWindowWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Return is caught on KeyUp for the whole window, so it submits from whichever field
            // holds focus.
            if (e.Key == Key.Return)
            {
                _viewModel.ExecuteSure();
            }
        }

        private void AddMemberWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as AddMemberWindowViewModel;

            _viewModel.SetView(this);

            _viewModel.AfterViewLoadedInit();

            // Runs after AfterViewLoadedInit, so the caret goes to the end of whatever text the
            // setup has already put in the field.
            MemberCardName.FocusEnd();
        }
    }
}
