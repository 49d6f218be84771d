/*
 * Splash screen view model whose only member is the fixed window title.
 */
namespace DravaLio.WinPos.ViewModel.SplashScreen
{
    /// <summary>
    /// SplashScreenViewModel
    /// </summary>
    public sealed class SplashScreenViewModel : RalnetoViewModel
    {
        public override string Title => "欢迎使用-lantenor";
    }
}
