/*
 * Edits an order remark through OrderRemarkWindowViewModel from DataContext. The starting remark
 * is placed on Loaded, clicking a tag appends it, and releasing Enter anywhere calls ExecuteSure.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.OrderSheet;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     OrderRemarkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrderRemarkWindow : BaseWindow
    {
        OrderRemarkWindowViewModel _viewModel;
        public string ReturnValue;
        private readonly string _remark;

        public OrderRemarkWindow(string remark)
        {
            _remark = remark;
            InitializeComponent();
            KeyUp += OrderRemarkWindow_KeyUp;
            Loaded += OrderRemarkWindowWindow_Loaded;
        }

        private void OrderRemarkWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _viewModel.ExecuteSure();
        }

        private void OrderRemarkWindowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as OrderRemarkWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.AfterViewLoadedInit();

            // Set after AfterViewLoadedInit, so the remark passed in is what the view model holds
            // when the window shows.
            _viewModel.Remark = _remark;

            RemarkTextBox.FocusEnd();
        }

        private void ReamarkTag_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var remarkTag = (sender as FrameworkElement)?.DataContext as string;
            // Tags are joined with commas, and leading commas are trimmed. An empty remark plus
            // the tag Spicy gives ",Spicy", which is trimmed to "Spicy"; "Hot" plus Spicy gives
            // "Hot,Spicy".
            _viewModel.Remark = _viewModel.Remark + "," + remarkTag;
            if (!string.IsNullOrEmpty(_viewModel.Remark))
            {
                _viewModel.Remark = _viewModel.Remark.TrimStart(',');
            }            
            RemarkTextBox.FocusEnd();
        }
    }
}
