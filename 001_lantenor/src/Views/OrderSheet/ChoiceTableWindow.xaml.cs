/*
 * Picks a book table from a list, with ChoiceTableWindowViewModel from DataContext doing the work.
 * The constructor only keeps the table list, the preselected table and the operation name. Once
 * the window has loaded, these are copied into the view model, and each table click is forwarded
 * to its Dispatch.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;

namespace DravaLio.WinPos.Views.OrderSheet
{
    /// <summary>
    ///     ChoiceTableWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChoiceTableWindow
    {
        private readonly BookTableModel _indexSelectedBookTableModel;
        private readonly ObservableCollection<BookTableModel> _bookTableModels;
        private readonly string _operateName;
        public string ReturnValue;
        private ChoiceTableWindowViewModel _viewModel;

        internal ChoiceTableWindow(ObservableCollection<BookTableModel> bookTableModels, BookTableModel indexSelectedBookTableModel, string operateName)
        {
            InitializeComponent();
            _bookTableModels = bookTableModels;
            _indexSelectedBookTableModel = indexSelectedBookTableModel;
            _operateName = operateName;
            // The view model is read from DataContext only in Loaded, so the constructor's
            // arguments wait in fields until then.
            Loaded += ChoiceTableWindow_Loaded;
        }

        private void ChoiceTableWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as ChoiceTableWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.IndexSelectedBookTableModel = _indexSelectedBookTableModel;
            _viewModel.OperateName = _operateName;
            _viewModel.BookTableModels = _bookTableModels;
        }

        private void BookTable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //选中的对象
            var bookTableModel = (sender as FrameworkElement).DataContext as BookTableModel;
            // The clicked element's DataContext is passed on as the chosen table; this relies on
            // Loaded having already set _viewModel.
            _viewModel.Dispatch(bookTableModel);
        }

    }
}
