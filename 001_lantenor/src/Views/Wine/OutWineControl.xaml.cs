/*
 * A code-behind for a wine checkout screen, built from a looked-up item and the card number
 * carried over from the query screen. On load it passes both to the view model from the
 * DataContext and then asks it to fetch goods. Clicking a goods tile sends that tile's commodity
 * to the view model's selected list.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Wine;
using DravaLio.WinPos.ViewModel.Wine;
using System.Windows.Controls;
using System.Windows.Input;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    ///     出货界面
    /// </summary>
    public partial class OutWineControl
    {
        /// <summary>
        /// Held until Loaded, because the view model does not exist before then.
        /// </summary>
        private readonly QueryByNumberItem _queryByNumberItem;

        private OutWineControlViewModel _viewModel;

        private readonly string _cardNumFromPreviousPage;

        public OutWineControl(QueryByNumberItem queryByNumberItem, string cardNumFromPreviousPage)
        {
            InitializeComponent();
            _queryByNumberItem = queryByNumberItem;
            _cardNumFromPreviousPage = cardNumFromPreviousPage;
            Loaded += OutWineControl_Loaded;
        }

        private void OutWineControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel = DataContext as OutWineControlViewModel;
            _viewModel.SetView(this);
            _viewModel.CardNumFromPreviousPage = _cardNumFromPreviousPage;
            _viewModel.QueryByNumberItem = _queryByNumberItem;
            // Goods are queried only after the card number and item are set on the view model.
            _viewModel.QueryGoods();
        }


        /// <summary>
        ///     选中商品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Goods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If the sender is not a Border or its DataContext is not a CommodityListItem, null is
            // passed on as is.
            var commodity = (sender as Border)?.DataContext as CommodityListItem;
            _viewModel.AddSelectedGoods(commodity);
        }

        private void SelectedGoodsDataGrid_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handled feedback keeps touch panning past the grid's edge from moving the window.
            e.Handled = true;
        }
    }
}
