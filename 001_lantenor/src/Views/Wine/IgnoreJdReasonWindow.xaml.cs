/*
 * A code-behind that wires an ignore-reason dialog to its view model on load, then lets the view
 * model run its own setup. Releasing Enter triggers the view model's confirm action.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.ViewModel.Wine;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// 忽略原因
    /// </summary>
    public partial class IgnoreJdReasonWindow
    {
        private IgnoreJdReasonWindowViewModel _viewModel;

        /// <summary>
        /// Public slot for the entered reason; nothing in this class assigns it.
        /// </summary>
        public string ReturnValue;

        public IgnoreJdReasonWindow()
        {
            InitializeComponent();
            KeyUp += IgnoreJdReasonWindow_KeyUp;
            Loaded += IgnoreJdReasonWindow_Loaded;
        }
        
        private void IgnoreJdReasonWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                _viewModel.ExecuteSure();
        }

        private void IgnoreJdReasonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as IgnoreJdReasonWindowViewModel;
            // The view is handed over before AfterViewLoadedInit, so that setup can already reach
            // the window.
            _viewModel.SetView(this);

            _viewModel.AfterViewLoadedInit();
        }
    }
}
