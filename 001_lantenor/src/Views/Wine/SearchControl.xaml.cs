/*
 * Storage record search code-behind: on load it connects to its view model, focuses the phone box,
 * sets up the on-screen keyboard and runs the first record query. Each page change in the data
 * pager repeats that query. With auto keyboard on, clicking or focusing the phone box shows the
 * keyboard at a LeftTop anchor sized from the box, and losing focus hides it.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.Wine;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// SearchControl.xaml 的交互逻辑
    /// </summary>
    public partial class SearchControl
    {
        private SearchControlViewModel? _viewModel;
        public SearchControl()
        {
            InitializeComponent();
            Loaded += SearchControl_Loaded;
        }

        private void SearchControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as SearchControlViewModel;
            _viewModel.SetView(this);

            TelTextBox.FocusEnd();
            SubKeyBoardEvents();
            // This is the first query, and it runs after the view model has been given the view.
            _viewModel.QueryStorageRecords();
        }

        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataPager_OnPageChanged(object sender, PageChangedEventArgs e)
        {
            // The query is run again with no page argument; the pager event arguments are ignored.
            _viewModel.QueryStorageRecords();
        }

        /// <summary>
        /// 处理键盘出现事件
        /// </summary>
        private void SubKeyBoardEvents()
        {
            var commUtils = IocManager.Instance.Resolve<CommUtils>();

            if (commUtils.AutoPopKeyboard)
            {
                TelTextBox.LostFocus += (c, e) =>
                {
                    commUtils.HideKeyboard();
                }; //输入框失去焦点隐藏键盘
                TelTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    // The box's rendered width and height are read when the click happens, so the
                    // keyboard follows the box's current size.
                    commUtils.ShowKeyboard(sender as FrameworkElement, "LeftTop", (sender as FrameworkElement).ActualWidth, (sender as FrameworkElement).ActualHeight); //输入框点击显示键盘
                };
                TelTextBox.GotFocus += (sender, e) =>
                {
                    // Focus gained by keyboard navigation as well as by touch raises the keyboard
                    // with the same anchor and size.
                    commUtils.ShowKeyboard(sender as FrameworkElement, "LeftTop", (sender as FrameworkElement).ActualWidth, (sender as FrameworkElement).ActualHeight); //输入框获取焦点显示键盘
                };
            }
        }
    }
}
