/*
 * Code-behind for an update download window: once loaded, it takes its view model from the
 * DataContext and hands itself over, and the download button passes clicks on to that view model.
 */
using System.Windows;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Popup;

namespace DravaLio.WinPos.Views.Popup
{
    /// <summary>
    /// DownloadUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadUpdateWindow
    {
        
        private DownloadUpdateWindowViewModel? _viewModel;
        public DownloadUpdateWindow()
        {
            InitializeComponent();
            Loaded += DownloadUpdateWindowWindow_Loaded;

        }
 
        private void DownloadUpdateWindowWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the only place _viewModel is assigned, and the click handler uses it.
            _viewModel = DataContext as DownloadUpdateWindowViewModel;
            _viewModel.SetView(this);
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DownloadFile();
        }
    }
}
