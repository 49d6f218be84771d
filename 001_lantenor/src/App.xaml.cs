using System.Windows;

namespace DravaLio.WinPos
{
    public partial class App : Application
    {
    }
}
