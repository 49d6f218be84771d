/*
 * Holds a notifier's background brush, message text and icon geometry as bindable properties. Each
 * setter routes the new value through the inherited Set call, passing its own property name, the
 * backing field and the same false flag.
 */
using System.Windows.Media;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Controls
{
    public class NotifierViewModel : RalnetoViewModel
    {
        private Brush _backgroundBrush;
        private string _message;
        private Geometry _iconData;

        public Brush BackgroundBrush
        {
            get => _backgroundBrush;
            set => Set(nameof(BackgroundBrush), ref _backgroundBrush, value, false);
        }

        public string Message
        {
            get => _message;
            set => Set(nameof(Message), ref _message, value, false);
        }

        public Geometry IconData
        {
            get => _iconData;
            set => Set(nameof(IconData), ref _iconData, value, false);
        }
    }
}
