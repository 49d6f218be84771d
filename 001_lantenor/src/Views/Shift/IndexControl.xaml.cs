/*
 * Shift bill list code-behind: on load it connects to its view model, sets the page size and runs
 * the first bill query. Every page change in the data pager runs the same query again without
 * passing a page number, so paging depends on state the view model holds. Touch boundary feedback
 * is swallowed.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Shift;

namespace DravaLio.WinPos.Views.Shift
{
    /// <summary>
    /// IndexControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndexControl
    {

        private IndexControlViewModel? _viewModel;
        public IndexControl()
        {
            InitializeComponent();
            Loaded += IndexControl_Loaded;
        }

        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as IndexControlViewModel;
            _viewModel.SetView(this);
            // The page size is set before the first query so that the initial request already uses
            // it.
            _viewModel.SetPageSize();
            _viewModel.QueryBill();
        }

        private void DataPager_OnPageChanged(object sender, PageChangedEventArgs e)
        {
            // This is the same call as on first load; the page change event arguments are not
            // read.
            _viewModel.QueryBill();
        }

        /// <summary>
        /// 由于禁止了滚动。当滚动事件传递给父元素（button）之后，会导致该事件执行完，会触发button的click事件，所以要设置mouseDown传播事件参数的属性为Handled为true,到达阻止传播的原因。
        /// 当在DrawerHost中使用时，就会导致Drawer关闭
        /// </summary>
        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
