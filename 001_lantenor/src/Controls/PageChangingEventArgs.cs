/*
 * Routed event arguments for a page-changing event; adds no data of its own.
 */
using System.Windows;

namespace DravaLio.WinPos.Controls
{
    public class PageChangingEventArgs : RoutedEventArgs
    {
    }
}
