/*
 * Code-behind for the member detail window. The constructor keeps the chosen member. On Loaded it
 * binds the view model from DataContext, passes that member in and only then runs the view model's
 * setup.
 */
using DravaLio.WinPos.ViewModel.Member;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto.Member;

namespace DravaLio.WinPos.Views.Member
{
    /// <summary>
    /// DetailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DetailWindow
    {
        #region InitProperty

        private DetailWindowViewModel _viewModel;
        private readonly MemberItem _selectedMember;

        #endregion

        public DetailWindow(MemberItem selectedMember)
        {
            InitializeComponent();

            _selectedMember = selectedMember;

            Loaded += DetailWindow_Loaded;
        }

        private void DetailWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as DetailWindowViewModel;

            _viewModel.SetView(this);

            // Assigned before AfterViewLoadedInit, so the member is already in place when the
            // setup runs.
            _viewModel.SelectedMember = _selectedMember;

            _viewModel.AfterViewLoadedInit();
        }

        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Stops a touch pan at the end of the scroll area from moving the window.
            e.Handled = true;
        }

    }
}
