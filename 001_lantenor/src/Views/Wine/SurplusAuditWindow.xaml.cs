/*
 * Audit window for one storage record. The storage id given to the constructor is copied into the
 * view model on load, the remark box gets focus and, if auto keyboard is on, the on-screen
 * keyboard handlers are attached. Releasing Enter anywhere in the window runs the view model's
 * confirm action.
 */
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.Wine;
using Abp.Dependency;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// SurplusAuditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SurplusAuditWindow
    {
        
        private SurplusAuditWindowViewModel? _viewModel;
        /// <summary>
        /// The id is held here because the view model is only fetched from the DataContext in the
        /// Loaded handler.
        /// </summary>
        private readonly string _storageId;
        public SurplusAuditWindow(string storageId)
        {
            InitializeComponent();
            _storageId = storageId;
            KeyUp += SurplusAuditWindow_KeyUp;
            Loaded += SurplusAuditWindow_Loaded;
        }

        /// <summary>
        /// 键盘响应
        /// </summary>
        private void SurplusAuditWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // The check runs on key release, so holding Enter down runs the confirm action only
            // once, not repeatedly as key-down auto-repeat would.
            if (e.Key == Key.Return)
            {
                _viewModel.ExecuteSure();
            }
        }

        private void SurplusAuditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as SurplusAuditWindowViewModel;
            _viewModel.SetView(this);
            // StorageId is set on load, before the user can interact with the window and trigger
            // the confirm action.
            _viewModel.StorageId = _storageId;
            SubKeyBoardEvents();
            RemarkTextBox.FocusEnd();
        }

        /// <summary>
        /// 处理键盘出现事件
        /// </summary>
        private void SubKeyBoardEvents()
        {
            var commUtils = IocManager.Instance.Resolve<CommUtils>();

            // When AutoPopKeyboard is off, the remark box gets no keyboard handlers at all and
            // relies on a physical keyboard.
            if (commUtils.AutoPopKeyboard)
            {
                RemarkTextBox.LostFocus += (c, e) =>
                {
                    commUtils.HideKeyboard();
                }; //输入框失去焦点隐藏键盘
                RemarkTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                {
                    // The remark box uses the same CenterBottom anchor as the drink storage view.
                    commUtils.ShowKeyboard(sender as FrameworkElement, "CenterBottom"); //输入框点击显示键盘
                };
                RemarkTextBox.GotFocus += (sender, e) =>
                {
                    commUtils.ShowKeyboard(sender as FrameworkElement, "CenterBottom"); //输入框获取焦点显示键盘
                };
            }
        }
    }
}
