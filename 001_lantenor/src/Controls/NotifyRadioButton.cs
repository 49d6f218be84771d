/*
 * Gives a RadioButton an integer NotifyCount dependency property that can be bound or styled. It
 * defaults to 0 because no metadata is registered.
 */
using System.Windows;
using System.Windows.Controls;

namespace DravaLio.WinPos.Controls
{
    public class NotifyRadioButton : RadioButton
    {
        public int NotifyCount
        {
            get { return (int)GetValue(NotifyCountProperty); }
            set { SetValue(NotifyCountProperty, value); }
        }

        public static readonly DependencyProperty NotifyCountProperty =
            DependencyProperty.Register("NotifyCount", typeof(int), typeof(NotifyRadioButton));
    }
}
