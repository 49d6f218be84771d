/*
 * A code-behind that binds a refund-reason dialog to its view model once it loads, passing in the
 * takeaway order item it was built with. Enter and Escape key releases are forwarded to the view
 * model's confirm and cancel actions.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Wine;
using System.Windows;
using System.Windows.Input;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    ///     退款原因窗口
    /// </summary>
    public partial class CancelReasonWindow
    {
        private CancelReasonWindowViewModel _viewModel;

        private readonly TakeawayOrderItem _takeawayOrderItem;

        public CancelReasonWindow(TakeawayOrderItem takeawayOrderItem)
        {
            InitializeComponent();
            _takeawayOrderItem = takeawayOrderItem;
        }

        private void CancelReasonWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The view model comes from the XAML DataContext, so it only exists from Loaded
            // onward, and the order item is held in a field until then.
            _viewModel = DataContext as CancelReasonWindowViewModel;
            _viewModel?.SetView(this);
            _viewModel.TakeawayOrderItem = _takeawayOrderItem;
        }

        private void CancelReasonWindow_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Keys other than Enter and Escape are ignored.
            switch (e.Key)
            {
                case Key.Enter:
                    _viewModel.ExecuteSure();
                    break;
                case Key.Escape:
                    _viewModel.ExecuteCancel();
                    break;
            }
        }
    }
}
