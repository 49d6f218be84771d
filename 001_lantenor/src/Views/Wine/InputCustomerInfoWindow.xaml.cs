/*
 * A code-behind for a dialog that captures customer details such as phone, name and sex for an
 * order. The constructor keeps the goods list, customer model, order id and read-only flag until
 * Loaded, then copies them into the view model from the DataContext. After that it optionally
 * wires an on-screen keyboard to the two text boxes, focuses the phone box and sets the sex radio
 * buttons. The phone box accepts only digit keys, and releasing Enter triggers the view model's
 * confirm action.
 */
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Wine;
using DravaLio.WinPos.ViewModel.Wine;
using Abp.Dependency;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    ///     录入客户信息窗口
    /// </summary>
    public partial class InputCustomerInfoWindow
    {
        /// <summary>
        /// These fields only carry constructor arguments until Loaded, when the view model exists.
        /// </summary>
        private readonly List<GoodsInfoModel> _allGoodsModels;

        private readonly CustomerInfoModel _customerInfoModel;

        private readonly bool _customerInfoReadOnly;

        private InputCustomerInfoWindowViewModel _viewModel;

        private readonly string _orderId;

        public InputCustomerInfoWindow(List<GoodsInfoModel> allGoodsInfos, CustomerInfoModel customerInfoModel, string orderId, bool customerInfoReadOnly)
        {
            InitializeComponent();
            _allGoodsModels = allGoodsInfos;
            _customerInfoModel = customerInfoModel;
            _orderId = orderId;
            _customerInfoReadOnly = customerInfoReadOnly;
            KeyUp += InputCustomerInfoWindow_KeyUp;
            Loaded += InputCustomerInfoWindow_Loaded;
        }

        private void InputCustomerInfoWindow_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                _viewModel.ExecuteSure();
        }

        private void InputCustomerInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as InputCustomerInfoWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.AllGoodsModels = _allGoodsModels;
            _viewModel.CustomerInfoModel = _customerInfoModel;
            _viewModel.OrderId = _orderId;
            _viewModel.CustomerInfoReadOnly = _customerInfoReadOnly;
            SubKeyBoardEvents();
            // The caret is placed at the end of the phone box, so typing continues the existing
            // number.
            TelTextBox.FocusEnd();

            // This reads the customer model through the view model, which was just assigned, so
            // the buttons reflect the model that was passed in.
            CheckedSex(_viewModel.CustomerInfoModel.Sex);
        }

        /// <summary>
        /// Both numeric keypad digits and top-row digits are let through, and every other key is
        /// marked handled.
        /// </summary>
        private void TelTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            //<--小键盘
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                e.Handled = false;
                return;
            }
            //-->

            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                e.Handled = false;
                return;
            }

            e.Handled = true;
        }

        /// <summary>
        ///     订阅键盘的所有事件
        /// </summary>
        private void SubKeyBoardEvents()
        {
            // The keyboard helper comes from the ABP IoC container, and the handlers are attached
            // only when its AutoPopKeyboard setting is on.
            var commUtils = IocManager.Instance.Resolve<CommUtils>();
            if (commUtils.AutoPopKeyboard)
            {
                // The keyboard shows when a box is clicked or gains focus, and hides when it loses
                // focus.
                TelTextBox.LostFocus += (c, e) => { commUtils.HideKeyboard(); };
                TelTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                    commUtils.ShowKeyboard(sender as FrameworkElement);
                TelTextBox.GotFocus += (sender, e) => commUtils.ShowKeyboard(sender as FrameworkElement);

                NameTextBox.LostFocus += (c, e) => { commUtils.HideKeyboard(); };
                NameTextBox.PreviewMouseLeftButtonDown += (sender, e) =>
                    commUtils.ShowKeyboard(sender as FrameworkElement);
                NameTextBox.GotFocus += (sender, e) => commUtils.ShowKeyboard(sender as FrameworkElement);
            }
        }


        /// <summary>
        ///     勾选性别
        /// </summary>
        /// <param name="sex"></param>
        private void CheckedSex(int? sex)
        {
            // A sex of 0 checks male, 1 checks female, and null clears both buttons; any other
            // value leaves them unchanged.
            switch (sex)
            {
                case 0:
                    MaleRadioButton.IsChecked = true;
                    break;
                case 1:
                    FemaleRadioButton.IsChecked = true;
                    break;
                case null:
                    FemaleRadioButton.IsChecked = MaleRadioButton.IsChecked = null;
                    break;
            }
        }
    }
}
