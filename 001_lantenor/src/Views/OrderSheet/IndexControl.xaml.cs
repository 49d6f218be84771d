/*
 * Drives the ordering surface of tables, goods, set meals and the selected table's order through
 * IndexControlViewModel from DataContext. Loading queries tables, then goods categories, on a
 * background task and starts fixed-time calculation; unloading stops it. Clicks on goods and set
 * meals add TEMP entries to the selected table's LocalOrder, while table clicks open a free table
 * or load a used table's order.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;
using AutoMapper;
using DravaLio.WinPos.Func;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     IndexControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndexControl
    {
        IndexControlViewModel _viewModel;

        public IndexControl()
        {
            InitializeComponent();
            Loaded += IndexControl_Loaded;
            Unloaded += IndexControl_Unloaded;
        }

        private void IndexControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the timing begun in Loaded once the control leaves the tree.
            _viewModel.RequestEndCalcFixedTime();
        }

        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as IndexControlViewModel;
            _viewModel.SetView(this);
            // Both queries run in sequence off the UI thread, so Loaded returns at once and
            // BeginCalcFixedTime starts before either query finishes.
            Task.Factory.StartNew(() =>
            {
                _viewModel.QueryBookTableSync();
                _viewModel.QueryGoodsCategoriesSync();
            });
            _viewModel.BeginCalcFixedTime();
        }

        private void SelectedGoodsDataGrid_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking this handled stops WPF's default boundary feedback, which moves the window
            // when a touch scroll in the grid reaches its end.
            e.Handled = true;
        }

        private void Goods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mapper is resolved per click and released in finally, even if mapping or
            // insertion throws.
            var mapper = IocManager.Instance.Resolve<IMapper>();
            try
            {
                var mallCommodityGetAllCommodityByStoreIdResDto = (sender as Border)?.DataContext as MallCommodityGetAllCommodityByStoreIdResDto;

                // Goods flagged HasEmpty or with SaleStatus 0 are skipped, and the click is marked
                // handled.
                if (mallCommodityGetAllCommodityByStoreIdResDto.HasEmpty || mallCommodityGetAllCommodityByStoreIdResDto.SaleStatus == 0)
                {
                    e.Handled = true;
                    return;
                }

                //餐厅商品转本地订单的商品菜品
                var goodsModel = mapper.Map<MallCommodityGetAllCommodityByStoreIdResDto, GoodsModel>(mallCommodityGetAllCommodityByStoreIdResDto);
                // The new line starts as one TEMP, NORMAL item with the catalogue's unit prices
                // and no approval status.
                goodsModel.GoodsStatus = "TEMP";
                goodsModel.GoodsType = "NORMAL";
                goodsModel.UnitOriginalPrice = mallCommodityGetAllCommodityByStoreIdResDto.OriginalPrice;
                goodsModel.UnitDiscountedPrice = mallCommodityGetAllCommodityByStoreIdResDto.DiscountedPrice; 
                goodsModel.GoodsCount = 1;
                goodsModel.MallCommondity = mallCommodityGetAllCommodityByStoreIdResDto.Id;
                goodsModel.ApprovalStatus = null;
                _viewModel.InsertGoodsModelToSetMealGroup(_viewModel.SelectedBookTableModel.LocalOrder.NullSetMealGroup, goodsModel);
            }
            finally
            {
                IocManager.Instance.Release(mapper);
            }
        }

        /// <summary>
        ///     餐桌列表中某个元素被单击
        /// </summary>
        private void BookTable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var bookTableModel = (sender as FrameworkElement).DataContext as BookTableModel;
            if (bookTableModel == null)
            {
                return;
            }
            // Only FREE and USE are acted on; any other state leaves the click without effect.
            switch (bookTableModel.BookTableState)
            {
                case "FREE" : //空闲的桌子，那么打开桌子
                    _viewModel.OpenTable(bookTableModel);
                    break;
                case "USE":
                    Task.Factory.StartNew(() =>
                    {
                        _viewModel.QueryMallPayOrderByTableSync(bookTableModel);
                    }); //已经在使用的桌子，那么查询该桌的订单
                    break;
            }
        }

        #region SetMeal

        private void SetMeal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var editSetMealWindow = new EditSetMealWindow((sender as FrameworkElement)?.DataContext as SetMealList)
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Any result but true, including closing the dialog, leaves the order unchanged.
            var ret = editSetMealWindow.ShowDialog();
            if (ret != true)
            {
                return;
            }

            var setMeal = editSetMealWindow.DeepClonedSetMeal;


            // The group takes its id, name and price from the edited set meal, with quantity 1 in
            // TEMP status; it is inserted into the order before its goods are filled in.
            var setMealGroup = new SetMealGroup(_viewModel.SelectedBookTableModel.LocalOrder, setMeal)
            {
                SetMealId = setMeal.Id,
                SetMealName = setMeal.Name,
                Price = setMeal.Price,
                Num = 1,
                Status = "TEMP"
            };

            //把套菜组加到订单中
            _viewModel.InsertSetMealGroup(setMealGroup);
            //将套餐内容展示到套餐组中
            _viewModel.ResetGoodsModelsInSetMealGroupFromSetMealList(setMealGroup, setMeal);
        }


        #endregion
    }
}
