/*
 * Declares handler signatures for page-changed and page-changing events, each with its own
 * argument type.
 */
namespace DravaLio.WinPos.Controls
{
    public delegate void PageChangedRouteEventHandler(object sender, PageChangedEventArgs e);

    public delegate void PageChangingRouteEventHandler(object sender, PageChangingEventArgs e);
}
