/*
 * Code-behind for the bill list view. Once loaded, it takes the view model from DataContext,
 * attaches the view to it and lets the view model run its post-load setup.
 */
using System.Windows;
using DravaLio.WinPos.ViewModel.Bill;
using System.Windows.Input;
using DravaLio.WinPos.Model;

namespace DravaLio.WinPos.Views.Bill
{
    /// <summary>
    /// IndexControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndexControl
    {
        #region InitProperty

        private IndexControlViewModel _viewModel;

        #endregion

        public IndexControl()
        {
            InitializeComponent();

            Loaded += IndexControl_Loaded;
        }

        private void IndexControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast gives null if DataContext is not an IndexControlViewModel, and SetView
            // would then throw.
            _viewModel = DataContext as IndexControlViewModel;

            _viewModel.SetView(this);

            _viewModel.AfterViewLoadedInit();
        }


        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handled boundary feedback keeps a touch pan at the scroll limit from moving the
            // whole window.
            e.Handled = true;
        }
    }
}
