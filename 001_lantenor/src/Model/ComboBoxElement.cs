/*
 * A label and value pair for combo box items. Value is an object, so any type fits, and
 * MvvmLight's Set raises PropertyChanged only when a value changes.
 */
using GalaSoft.MvvmLight;

namespace DravaLio.WinPos.Model
{
    public class ComboBoxElement : ViewModelBase
    {
        private string _display;

        public string Display
        {
            get => _display;
            set => Set(nameof(Display), ref _display, value);
        }

        private object _value;

        public object Value
        {
            get => _value;
            set => Set(nameof(Value), ref _value, value);
        }
    }
}
