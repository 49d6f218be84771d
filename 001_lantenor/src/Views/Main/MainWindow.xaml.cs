/*
 * Main shell window. Its constructor closes the splash screen and shows the login dialog modally,
 * then builds the UI only if login succeeds. Once loaded, it selects and shows the first menu
 * entry and starts the touch window, background work and update check. Closing the window shuts
 * the whole application down.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.Main;
using DravaLio.WinPos.Views.Login;
using DravaLio.WinPos.Views.SplashScreen;

namespace DravaLio.WinPos.Views.Main
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        #region 字段 

        private MainWindowViewModel _viewModel;

        #endregion

        public MainWindow()
        {
            //先关掉启动页
            Application.Current.Windows.Cast<Window>().FirstOrDefault(m => m.GetType() == typeof(SplashScreenWindow))?.Close();

            // The login dialog runs before InitializeComponent, so the main window's UI is never
            // built for a failed or cancelled login.
            LoginWindow loginWindow = new LoginWindow();
            bool? dialog = loginWindow.ShowDialog();
            // ShowDialog returns false or null when the dialog is closed without success, and
            // either result ends the process with exit code 0.
            if (dialog != true)
            {
                Environment.Exit(0);
            }

            InitializeComponent();

            Closing += MainWindow_Closing;

            Loaded += MainWindow_Loaded;
        }

        private static void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Shuts down the whole application when the main window closes, not just this window.
            Application.Current.ShutDownApp();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as MainWindowViewModel;

            _viewModel.SetView(this);

            _viewModel.AfterViewLoadedInit();

            // If ItemModels is empty, FirstOrDefault gives null, and that null is passed on to
            // ChangeContent.
            _viewModel.SelectedMenuModel = _viewModel.ItemModels.FirstOrDefault();

            _viewModel.ChangeContent(_viewModel.SelectedMenuModel);

            _viewModel?.ShowTouchWindow();

            _viewModel.AddBackgroundWorks();

            _viewModel.CheckUpdate();
        }

        //菜单点击
        private void Menu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each menu element carries its MenuItemModel as DataContext, and that model is passed
            // on to switch the displayed content.
            FrameworkElement c = sender as FrameworkElement;

            _viewModel.ChangeContent(c.DataContext as Model.MenuItemModel);
        }
    }
}
