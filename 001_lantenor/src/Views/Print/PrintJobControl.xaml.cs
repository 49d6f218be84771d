/*
 * Print job view code-behind that ties its view model to the control's lifetime. On load it takes
 * the view model from the DataContext, passes itself in and runs the view model's post-load setup;
 * on unload it tells the view model the view is going away. Both lists swallow touch boundary
 * feedback.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.ViewModel.Print;

namespace DravaLio.WinPos.Views.Print
{
    /// <summary>
    /// PrintJobControl.xaml 的交互逻辑
    /// </summary>
    public partial class PrintJobControl
    {
        private PrintJobControlViewModel? _viewModel;
        public PrintJobControl()
        {
            InitializeComponent();
            Loaded += PrintJobControl_Loaded;
            Unloaded += PrintJobControl_Unloaded;
        }
        private void PrintJobControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The null check covers an unload when the DataContext was not a
            // PrintJobControlViewModel, since the cast uses as.
            _viewModel?.BeginViewUnLoaded();
        }

        private void PrintJobControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as PrintJobControlViewModel;
            _viewModel.SetView(this);
            _viewModel.AfterViewLoadedInit();
        }

        private void PrintJobDataGrid_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking this handled stops WPF from shifting the whole window when a touch pan
            // reaches the end of the grid.
            e.Handled = true;
        }

        private void DeviceListView_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
    }
}
