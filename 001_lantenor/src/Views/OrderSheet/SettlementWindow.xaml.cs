/*
 * Code-behind for the settlement window. On Loaded it hands the booking to the view model and
 * initialises it. It filters typed characters in the money box and, for cash payment, clamps the
 * amount to MaxPayMoney and writes the change into the local order. Return in the bar-code box
 * starts a mobile-pay order. A pay-success animation draws a trail behind the pen element.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.ViewModel.OrderSheet;
using Storyboard = System.Windows.Media.Animation.Storyboard;


namespace DravaLio.WinPos.Views.OrderSheet
{
    public partial class SettlementWindow
    {
        private SettlementWindowViewModel _viewModel;

        private readonly BookTableModel _bookTableModel;

        internal SettlementWindow(BookTableModel bookTableModel)
        {
            InitializeComponent();
            _bookTableModel = bookTableModel;
            Loaded += SettlementWindow_Loaded;
        }

        private void SettlementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as SettlementWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.BookTableModel = _bookTableModel;
            _viewModel.AfterViewLoadedInit();

        }

        /// <summary>
        /// Pen position from the previous animation tick; null until the first tick, so no line is
        /// drawn then.
        /// </summary>
        private double? _paySuccessLinePrevX1;
        private double? _paySuccessLinePrevY1;

        private void InputMoneyTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Only one decimal point may be typed.
            if (e.Text == _viewModel.PointString && textBox.Text.ContainsIgnoreCase(_viewModel.PointString))
            {
                e.Handled = true;
                return;
            }

            // The substring starts at the point, so at most Digits decimals are allowed. Example:
            // with Digits = 2, "12.5" gives ".5" (length 2), which is allowed, while "12.55" gives
            // ".55" (length 3), which is blocked.
            if (textBox.Text.ContainsIgnoreCase(_viewModel.PointString) && textBox.Text
                    .Substring(textBox.Text.IndexOf(_viewModel.PointString, StringComparison.Ordinal)).Length > _viewModel.Digits)
            {
                e.Handled = true;
                return;
            }

            // Rejects any input containing a character other than a digit, '.' or '-'.
            Regex re = new Regex(@"[^0-9.-]+");
            e.Handled = re.IsMatch(e.Text);
        }

        private void InputMoneyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Change is only computed when the cash (notes) payment option is selected.
            if (NotesPayRadioButton.IsChecked != true) return;

            //只输入了"-"或"."等还不是金额时,同未输入
            if (string.IsNullOrEmpty(InputMoneyTextBox.Text) || !decimal.TryParse(InputMoneyTextBox.Text, out var inputMoney))
            {
               _viewModel.BookTableModel.LocalOrder.GiveMoney = decimal.Zero;
               return;
            }

            // An amount above MaxPayMoney is replaced with MaxPayMoney, and focus is restored to
            // the money box.
            if (inputMoney > _viewModel.MaxPayMoney)
            {
                _viewModel.InputMoney = _viewModel.MaxPayMoney.ToString(CultureInfo.InvariantCulture);
                _viewModel.SetMoneyTextBoxFocus();
            }

            decimal waitingPayMoney = _viewModel.BookTableModel.LocalOrder.WaitingPayMoney.GetValueOrDefault();
            // Parses the view model's InputMoney, which holds MaxPayMoney after the clamp above.
            // Example: input 100 with 85.5 waiting gives change 14.5.
            _viewModel.BookTableModel.LocalOrder.GiveMoney = decimal.Parse(_viewModel.InputMoney) - waitingPayMoney;
        }

        private void BarCodeTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _viewModel?.CreateMobilePayOrder();
            }
        }

        /// <summary>
        /// Each animation tick adds a white 2-pixel line from the pen's last translation offset to
        /// its current one, so the pen leaves a trail on the canvas.
        /// </summary>
        private void PaySuccessStoryboard_OnCurrentTimeInvalidated(object sender, EventArgs e)
        {
            var translateTransform = Pen.RenderTransform;

            if (_paySuccessLinePrevX1.HasValue && _paySuccessLinePrevY1.HasValue)
            {
                Line l = new Line
                {
                    Stroke = new SolidColorBrush(Colors.White),
                    StrokeThickness = 2,
                    X1 = _paySuccessLinePrevX1.Value, 
                    X2 = translateTransform.Value.OffsetX, 
                    Y1 = _paySuccessLinePrevY1.Value, 
                    Y2 = translateTransform.Value.OffsetY
                };

                Canvas.Children.Add(l);
            }
            
            _paySuccessLinePrevX1 = translateTransform.Value.OffsetX;
            _paySuccessLinePrevY1 = translateTransform.Value.OffsetY;
        }
    }
}
