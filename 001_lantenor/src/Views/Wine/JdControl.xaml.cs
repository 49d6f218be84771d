/*
 * A code-behind for a wine-control screen that connects to its view model on load, runs the view
 * model's init, and then loads storage records. Page changes in the pager reload those records
 * only for the save-wine and out-wine modes.
 */
using DravaLio.WinPos.ViewModel.Wine;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.Func.Extensions;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// 酒控界面
    /// </summary>
    public partial class JdControl 
    {
        private JdControlViewModel _viewModel;

        public JdControl()
        {
            InitializeComponent();
            Loaded += JdControl_Loaded;
        }

        private void JdControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as JdControlViewModel;
            _viewModel.SetView(this);
            _viewModel.AfterViewLoadedInit();
            // Records are fetched right after init, so the first page appears without user action.
            _viewModel.QueryStorageRecords();
            
        }

        /// <summary>
        /// Marking the feedback handled stops WPF from shifting the window when touch panning
        /// reaches the end of the list.
        /// </summary>
        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void DataPager_OnPageChanged(object sender, Controls.PageChangedEventArgs e)
        {
            var itype = _viewModel.JdType;
            // In other modes a page change does nothing here.
            if (itype == Model.Enum.JdTypeEnum.SaveWine || itype == Model.Enum.JdTypeEnum.OutWine)
            {
                _viewModel.QueryStorageRecords();
            }
        }
    }
}
