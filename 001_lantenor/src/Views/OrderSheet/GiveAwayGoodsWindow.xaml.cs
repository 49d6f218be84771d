/*
 * A dialog for a give-away on one book table, backed by GiveAwayGoodsWindowViewModel from
 * DataContext. On Loaded the view and the table go to the view model, then its init step runs;
 * releasing Enter anywhere in the window calls ExecuteSure.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     GiveAwayGoodsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GiveAwayGoodsWindow : BaseWindow
    {
        private readonly BookTableModel _selectedBookTableModel;
        GiveAwayGoodsWindowViewModel _viewModel;
        public Tuple<int, string> ReturnValue;

        public GiveAwayGoodsWindow(BookTableModel selectedBookTableModel)
        {
            InitializeComponent();
            _selectedBookTableModel = selectedBookTableModel;
            KeyUp += GiveAwayGoodsWindow_KeyUp;
            Loaded += GiveAwayGoodsWindow_Loaded;
        }

        private void GiveAwayGoodsWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _viewModel.ExecuteSure();
        }

        private void GiveAwayGoodsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as GiveAwayGoodsWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.SelectedBookTableModel = _selectedBookTableModel;
            // Runs last, so the init step already sees this window and the selected table.
            _viewModel.AfterViewLoadedInit();
        }
    }
}
