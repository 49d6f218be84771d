/*
 * Code-behind for the bill refund window. It keeps the order detail passed in, and once loaded
 * links itself to the BillRefundWindowViewModel from its DataContext and hands that detail over.
 * Enter confirms, and clicking a refundable goods row asks the view model to move that item to the
 * goods to be refunded.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Model.Print;
using DravaLio.WinPos.ViewModel;
using DravaLio.WinPos.ViewModel.Bill;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace DravaLio.WinPos.Views.Bill
{
    public partial class BillRefundWindow : BaseWindow
    {
        private readonly MallPayOrderPayOrderDetailResDto _mallPayOrderPayOrderDetail;
        private BillRefundWindowViewModel _viewModel;

        public BillRefundWindow(MallPayOrderPayOrderDetailResDto mallPayOrderPayOrderDetail)
        {
            InitializeComponent();
            _mallPayOrderPayOrderDetail = mallPayOrderPayOrderDetail;
            KeyUp += BillRefundWindow_KeyUp;
            Loaded += BillRefundWindowWindow_Loaded;
        }

        private void BillRefundWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Relies on Loaded having already set _viewModel.
                _viewModel.ExecuteSure();
            }
        }

        private void BillRefundWindowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as BillRefundWindowViewModel;
            // SetView comes first so the view model can reach this window, for example to set its
            // dialog result.
            _viewModel.SetView(this);
            _viewModel.AfterViewLoadedInit(_mallPayOrderPayOrderDetail);
        }

        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking it handled stops WPF from shifting the window when a touch pan hits the end
            // of a scrollable list.
            e.Handled = true;
        }

        private void CanRefundBackGoodsDataGrid_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (CanRefundBackGoodsDataGrid.SelectedItem is GoodsModel model)
            {
                _viewModel.MoveToWillRefundCollection(model);
            }
        }
    }
}
