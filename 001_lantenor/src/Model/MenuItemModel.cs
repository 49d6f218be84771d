/*
 * One menu entry with an icon and its size, a title and a count of new messages. MvvmLight's Set
 * raises PropertyChanged only when a value actually changes.
 */
using GalaSoft.MvvmLight;

namespace DravaLio.WinPos.Model
{
    public class MenuItemModel : ViewModelBase
    {
        /// <summary>
        /// Plain auto-property that does not go through Set, so a change after binding is not
        /// signalled to the view.
        /// </summary>
        public string Perms { get; set; }

        private string _icon;

        public string Icon
        {
            get => _icon;
            set => Set(nameof(Icon), ref _icon, value);
        }

        private string _title;

        public string Title
        {
            get => _title;
            set => Set(nameof(Title), ref _title, value);
        }

        private double _iconWidth;

        public double IconWidth
        {
            get => _iconWidth;
            set => Set(nameof(IconWidth), ref _iconWidth, value);
        }

        private double _iconHeight;

        public double IconHeight
        {
            get => _iconHeight;
            set => Set(nameof(IconHeight), ref _iconHeight, value);
        }

        private int _totalNewMessageCount;

        //消息总数
        public int TotalNewMessageCount
        {
            get => _totalNewMessageCount;
            set => Set(nameof(TotalNewMessageCount), ref _totalNewMessageCount, value);
        }
    }
}
