/*
 * Window code-behind whose constructor only loads the XAML-defined content.
 */
namespace DravaLio.WinPos.Views.SplashScreen
{
    /// <summary>
    /// 启动页
    /// </summary>
    public partial class SplashScreenWindow
    {
        public SplashScreenWindow()
        {
            InitializeComponent();
        }
    }
}
