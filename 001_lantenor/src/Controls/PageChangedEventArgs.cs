/*
 * Routed event arguments for a page-changed event, passing the event and source straight to the
 * base.
 */
using System.Windows;

namespace DravaLio.WinPos.Controls
{
    public class PageChangedEventArgs : RoutedEventArgs
    {
        public PageChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
