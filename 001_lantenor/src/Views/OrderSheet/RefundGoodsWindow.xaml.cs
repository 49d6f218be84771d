/*
 * Code-behind for the refund-goods window. It receives the selected table booking in its
 * constructor, gives it to the view model once loaded, and then lets the view model initialise.
 * Pressing Return runs the view model's confirm action.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;


namespace DravaLio.WinPos.Views.OrderSheet
{
    public partial class RefundGoodsWindow
    {
        private readonly BookTableModel _selectedBookTableModel;
        private RefundGoodsWindowViewModel _viewModel;
        
        public RefundGoodsWindow(BookTableModel selectedBookTableModel)
        {
            InitializeComponent();
            _selectedBookTableModel = selectedBookTableModel;
            KeyUp += RefundGoodsWindow_KeyUp;
            Loaded += RefundGoodsWindowWindow_Loaded;
        }

        private void RefundGoodsWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _viewModel.ExecuteSure();
            }
        }

        private void RefundGoodsWindowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as RefundGoodsWindowViewModel;
            _viewModel.SetView(this);
            // The booking must be set before AfterViewLoadedInit runs, since that initialisation
            // comes after the assignment here.
            _viewModel.SelectedBookTableModel = _selectedBookTableModel;
            _viewModel.AfterViewLoadedInit();
        }
    }
}
