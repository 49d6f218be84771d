/*
 * Date dialog around a Calendar: the constructor preselects an optional date, and SelectedDate
 * reads the calendar's selection whenever it is queried.
 */
using System;
using System.Windows;

namespace DravaLio.WinPos.Controls
{
    /// <summary>
    /// 选择日期的对话框
    /// </summary>
    public partial class DatePickerWindow
    {
        public DatePickerWindow() : this(null)
        {
        }

        public DatePickerWindow(DateTime? date)
        {
            InitializeComponent();
            Calendar.SelectedDate = date;
            // A null date selects nothing but still opens the calendar on today's month.
            Calendar.DisplayDate = date ?? DateTime.Today;
        }

        /// <summary>
        /// 选中的日期
        /// </summary>
        public DateTime? SelectedDate => Calendar.SelectedDate;

        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
