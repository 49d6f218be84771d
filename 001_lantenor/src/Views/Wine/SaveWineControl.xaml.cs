/*
 * Code-behind for storing drinks: an optional storage record item given to the constructor is kept
 * until load, then handed to the view model, which fills in customer and table details and loads
 * goods categories. Clicking a goods tile adds the commodity bound to that tile to the selection.
 * When auto keyboard is enabled, the pinyin search box shows an on-screen keyboard on click or
 * focus and hides it when focus is lost.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.Wine;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// SaveWineControl.xaml 的交互逻辑
    /// </summary>
    public partial class SaveWineControl
    {
        private SaveWineControlViewModel? _viewModel;
        /// <summary>
        /// This is null when the control is created without a record, and it is passed to the view
        /// model unchanged.
        /// </summary>
        private readonly DrinkStorageRecordItem _drinkStorageRecordItem;
        public SaveWineControl(DrinkStorageRecordItem drinkStorageRecordItem = null)
        {
            InitializeComponent();
            _drinkStorageRecordItem = drinkStorageRecordItem;
            Loaded += SaveWineControl_Loaded;
        }

        private void SaveWineControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as SaveWineControlViewModel;
            _viewModel.SetView(this);
            PinYinTextBox.FocusEnd();
            SubKeyBoardEvents();
            // The record is assigned before InitCustomerInfoAndTableNum runs, so that call can see
            // it.
            _viewModel.DrinkStorageRecordItem = _drinkStorageRecordItem;
            _viewModel.InitCustomerInfoAndTableNum();

            _viewModel.QueryGoodsCategories();
        }

        private void Goods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tile's DataContext is the commodity. If the sender is not a Border, or its
            // context is of another type, null is passed to AddSelectedGoods.
            var data = (sender as System.Windows.Controls.Border)?.DataContext as MallCommodityGetAllCommodityByStoreIdResDto;
            _viewModel.AddSelectedGoods(data);
        }

        private void SelectedGoodsDataGrid_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// 处理键盘出现事件
        /// </summary>
        private void SubKeyBoardEvents()
        {
            var commUtils = IocManager.Instance.Resolve<CommUtils>();

            // The setting is read once each time the control loads; changing it later neither adds
            // nor removes these handlers.
            if (commUtils.AutoPopKeyboard)
            {
                PinYinTextBox.LostFocus += (c, e) =>
                {
                    commUtils.HideKeyboard();
                }; //输入框失去焦点隐藏键盘
                PinYinTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    // The keyboard is anchored at CenterBottom with no size arguments, unlike the
                    // search view, which also passes the box's size.
                    commUtils.ShowKeyboard(sender as FrameworkElement, "CenterBottom"); //输入框点击显示键盘
                };
                PinYinTextBox.GotFocus += (sender, e) =>
                {
                    commUtils.ShowKeyboard(sender as FrameworkElement, "CenterBottom"); //输入框获取焦点显示键盘
                };
            }
        }
    }
}
