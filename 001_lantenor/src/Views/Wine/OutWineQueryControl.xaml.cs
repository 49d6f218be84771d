/*
 * A code-behind for the wine checkout query screen, which searches by card number and pages
 * through the results. On load it sets the view model's page size and card number, focuses the
 * card box, and searches at once when a card number was passed in. Releasing Enter and changing
 * pages both run the same search.
 */
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.Wine;
using System.Windows.Controls;
using System.Windows.Input;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    ///     出货查询界面
    /// </summary>
    public partial class OutWineQueryControl
    {
        private OutWineQueryControlViewModel _viewModel;

        private readonly string _cardNum;

        /// <summary>
        /// A null or empty card number opens the screen without an automatic search.
        /// </summary>
        public OutWineQueryControl(string cardNum = null)
        {
            InitializeComponent();
            _cardNum = cardNum;
            Loaded += OutWineQueryControl_Loaded;
            KeyUp += OutWineQueryControl_KeyUp;
        }

        private void OutWineQueryControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                _viewModel.QueryByNumber();
        }

        private void OutWineQueryControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel = DataContext as OutWineQueryControlViewModel;
            _viewModel.SetView(this);
            // Page size is set before any search, so the first query already pages correctly.
            _viewModel.SetPageSize();
            _viewModel.CardNum = _cardNum;
            CardNumTextBox.FocusEnd();
            //<--传入了卡号,直接查询
            if (!(string.IsNullOrEmpty(_viewModel.CardNum)))
            {
                _viewModel.QueryByNumber();
            }
            //-->
        }

        private void DataPager_OnPageChanged(object sender, Controls.PageChangedEventArgs e)
        {
            // The search reads the current page from the view model's state, so each page change
            // simply searches again.
            _viewModel.QueryByNumber();
        }

        private void UIElement_OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handled feedback keeps touch panning past the list's edge from moving the window.
            e.Handled = true;
        }
    }
}
