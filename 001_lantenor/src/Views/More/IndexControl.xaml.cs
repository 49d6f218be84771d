/*
 * Code-behind for the "more" menu main control; on Loaded it casts its DataContext to the index
 * view model and passes itself to that view model through SetView.
 */
using System.Windows;
using System.Windows.Controls;
using DravaLio.WinPos.ViewModel.More;


namespace DravaLio.WinPos.Views.More
{
    /// <summary>
    /// 更多菜单主界面
    /// </summary>
    public partial class IndexControl
    {
        IndexControlViewModel _viewModel;
        
        public IndexControl()
        {
            InitializeComponent();
            Loaded += IndexControl_Loaded;
        }
        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as IndexControlViewModel;
            _viewModel.SetView(this);
        }
    }
}
