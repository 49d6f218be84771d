/*
 * A modal dialog for entering a positive whole number, starting from a current value and
 * optionally capped by a maximum. The Loaded handler fills the text box and the cap label. Typing
 * is limited to digits, and a value above the cap is replaced by the cap while typing. Confirming
 * checks the minimum before storing the number in RetValue and closing with a true DialogResult,
 * while cancelling clears RetValue and closes with false.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func.Extensions;

namespace DravaLio.WinPos.Views
{
    /// <summary>
    ///     输入数字窗口
    /// </summary>
    public partial class InputNumberWindow
    {
        /// <summary>
        /// A cap below 1 turns off the clamp in Number_TextChanged, though the label still shows
        /// the raw value.
        /// </summary>
        private readonly int _maxValue;

        private readonly int _nowValue;

        private const int MinValue = 1;

        /// <summary>
        /// Stays null until a confirm succeeds, and is set back to null on cancel.
        /// </summary>
        public int? RetValue;

        /// <summary>
        ///     初始化输入数字窗口
        /// </summary>
        /// <param name="nowValue">当前数值</param>
        /// <param name="maxValue">最大允许的值,小于1则不限制</param>
        public InputNumberWindow(int nowValue, int maxValue)
        {
            InitializeComponent();
            _nowValue = nowValue;
            _maxValue = maxValue;
            Loaded += InputNumberWindow_Loaded;
        }

        private void InputNumberWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MaxInputTextBlock.Text = "当前最大允许输入数量:" + _maxValue;
            NumberTextBox.Text = _nowValue.ToString(CultureInfo.InvariantCulture);
            NumberTextBox.FocusEnd();
        }

        private void Number_TextChanged(object sender, TextChangedEventArgs e)
        {
            //当前的值
            var value = NumberTextBox.Text;
            // Empty or unparsable text is left alone here, and Sure reports it later.
            if (string.IsNullOrEmpty(value)) return;

            if (!int.TryParse(value, out var num)) return;

            // With a cap of 10, typing "25" rewrites the box to "10", and the caret is then moved
            // to the end of the new text.
            if (_maxValue >= 1 && num > _maxValue)
            {
                NumberTextBox.Text = _maxValue.ToString(CultureInfo.InvariantCulture);
                NumberTextBox.FocusEnd();
            }
        }

        /// <summary>
        ///     取消
        /// </summary>
        private void Cancel()
        {
            RetValue = null;

            DialogResult = false;
        }

        /// <summary>
        ///     确定
        /// </summary>
        private void Sure()
        {
            //当前的值
            var value = NumberTextBox.Text;
            // Empty input returns without a warning, so the dialog stays open.
            if (string.IsNullOrEmpty(value)) return;

            if (int.TryParse(value, out var num))
            {
                //<--是否少于最小值
                if (num < MinValue)
                {
                    Application.Current.ShowWarning($"最小数量为{MinValue}.");
                    return;
                }
                //-->

                RetValue = num;
                DialogResult = true;
            }
            else
            {
                // Reached for digit strings too long for an int, which TryParse cannot parse.
                Application.Current.ShowWarning("数量无效.");
            }
        }

        /// <summary>
        ///     关闭按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        /// <summary>
        ///     确认按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            Sure();
        }

        private void NumberTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // A composition that contains any non-digit character is marked handled, so it never
            // reaches the text box.
            var re = new Regex("[^0-9]+");
            e.Handled = re.IsMatch(e.Text);
        }
    }
}
