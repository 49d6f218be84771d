using System.Windows;

namespace DravaLio.WinPos.Controls
{
    /// <summary>
    /// 弹出窗口的基类
    /// </summary>
    public class BaseWindow : Window
    {
    }
}
