/*
 * Code-behind for the member recharge window. The constructor keeps the member, and Loaded binds
 * the view model, focuses the amount box, runs setup, passes in the member and queries that
 * member's activities. Return in the barcode box starts the recharge. Clicking an activity while
 * mobile pay is chosen clears the barcode and re-enables its box for a new scan.
 */
using DravaLio.WinPos.ViewModel.Member;
using System.Windows;
using System.Windows.Controls;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.Infrastructure.Dto.GatewayResDto.Member;

namespace DravaLio.WinPos.Views.Member
{
    /// <summary>
    /// RechargeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RechargeWindow
    {
        #region InitProperty

        private RechargeWindowViewModel _viewModel;
        private readonly MemberItem _selectedMember;

        #endregion

        public RechargeWindow(MemberItem selectedMember)
        {
            InitializeComponent();

            _selectedMember = selectedMember;

            Loaded += RechargeWindow_Loaded;
        }

        private void RechargeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as RechargeWindowViewModel;

            _viewModel.SetView(this);

            InputMoneyTextBox.FocusEnd();

            _viewModel.AfterViewLoadedInit();

            // The member is assigned after AfterViewLoadedInit, and before the activity query is
            // started.
            _viewModel.SelectedMember = _selectedMember;

            _viewModel.QueryMemberActivityAsync();
        }

        private void BarcodeTextBox_OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Submits the recharge on Return, for example when a scan ends with an Enter key.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                _viewModel.RechargeAsync();
            }
        }

        private void Activity_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking an activity does nothing here unless mobile pay is selected. When it is,
            // the old barcode is cleared and the box is enabled and focused so that the next code
            // goes into it.
            if (MobilePayRadioButton.IsChecked == true)
            {
                _viewModel.BarCode = null;
                BarcodeTextBox.IsEnabled = true;
                BarcodeTextBox.FocusEnd();
            }
        }
    }
}
