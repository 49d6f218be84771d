/*
 * A dialog for a goods quantity on one book table, backed by GoodsNumberWindowViewModel from
 * DataContext. On Loaded the view and the table are handed over before AfterViewLoadedInit, and
 * releasing Enter anywhere in the window calls ExecuteSure.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     GoodsNumberWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsNumberWindow : BaseWindow
    {
        private readonly BookTableModel _selectedBookTableModel;
        GoodsNumberWindowViewModel _viewModel;
        public int? ReturnValue;

        public GoodsNumberWindow(BookTableModel selectedBookTableModel)
        {
            InitializeComponent();
            _selectedBookTableModel = selectedBookTableModel;
            KeyUp += GoodsNumberWindow_KeyUp;
            Loaded += GoodsNumberWindow_Loaded;
        }

        private void GoodsNumberWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _viewModel.ExecuteSure();
        }

        private void GoodsNumberWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as GoodsNumberWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.SelectedBookTableModel = _selectedBookTableModel;
            // Called after SelectedBookTableModel is set, so the init step works with the table
            // passed to the constructor.
            _viewModel.AfterViewLoadedInit();
        }
    }
}
