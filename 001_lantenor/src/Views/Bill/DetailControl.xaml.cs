/*
 * Code-behind for the bill detail view. The constructor keeps the pay order id, and the Loaded
 * handler takes the view model from DataContext, gives it the view and the id, then starts the
 * bill detail query.
 */
using DravaLio.WinPos.ViewModel.Bill;
using System.Windows;
using System.Windows.Input;

namespace DravaLio.WinPos.Views.Bill
{
    /// <summary>
    /// DetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class DetailControl
    {
        #region InitProperty

        private readonly string _payOrderId;

        private DetailControlViewModel _viewModel;

        #endregion

        public DetailControl(string payOrderId)
        {
            InitializeComponent();

            _payOrderId = payOrderId;

            Loaded += DetailControl_Loaded;
        }

        private void DetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must already hold a DetailControlViewModel when Loaded fires, or the
            // cast yields null and the next call throws.
            _viewModel = DataContext as DetailControlViewModel;

            _viewModel.SetView(this);

            // Set before QueryBillDetail is called, so the id is in place when the query starts.
            _viewModel.PayOrderId = _payOrderId;

            _viewModel.QueryBillDetail();
        }

        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback handled stops the window from shifting when a touch pan
            // reaches the end of a scrollable area.
            e.Handled = true;
        }
    }
}
