/*
 * Customer name, phone and sex for a form. MvvmLight's Set raises PropertyChanged only when a
 * value changes, and Sex is nullable, so it stays null until set.
 */
using GalaSoft.MvvmLight;

namespace DravaLio.WinPos.Model.Wine
{
    public class CustomerInfoModel : ViewModelBase
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => Set(nameof(Name), ref _name, value);
        }

        private string _tel;

        public string Tel
        {
            get => _tel;
            set => Set(nameof(Tel), ref _tel, value);
        }

        private int? _sex;

        public int? Sex
        {
            get => _sex;
            set => Set(nameof(Sex), ref _sex, value);
        }
    }
}
