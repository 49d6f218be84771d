/*
 * Drives the checkout dialog for a table's order, with manual amount entry through an on-screen
 * keypad and scan-to-pay for mobile or member payments. The keypad commands edit the view's
 * InputMoneyTextBox directly, and CreateNotesPayOrder checks the entered amount against
 * WaitingPayMoney before it posts a payment. CreateMobilePayOrder posts a payment with the scanned
 * code, and a continuation then polls the pay-query action about once a second for up to 185
 * rounds. Both paths end in ShowSuccessPanel, which plays the success animation, waits two seconds
 * and closes the dialog. SetDialogResult cancels the shared CancellationTokenSource, so a running
 * poll stops when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.EventArgs;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    /// <summary>
    /// Registered as transient, so each settlement dialog gets its own cancellation source and
    /// payment state.
    /// </summary>
    public class SettlementWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        /// <summary>
        /// Most digits NumberClickCommand accepts after the decimal point.
        /// </summary>
        public int Digits = 2;
        /// <summary>
        /// The separator NumberClickCommand searches for when it limits decimal digits.
        /// </summary>
        public string PointString = ".";
        public decimal MaxPayMoney = 10000000;

        public SettlementWindowViewModel(HttpUtils httpUtils, ILogger logger)
        {
            _httpUtils = httpUtils;
            _logger = logger;
        }

        private string _payTypeChinese = "付款码支付";

        public string PayTypeChinese
        {
            get => _payTypeChinese;
            set => Set(nameof(PayTypeChinese), ref _payTypeChinese, value);
        }
        

        private string _tipMsg;

        public string TipMsg
        {
            get => _tipMsg;
            set => Set(nameof(TipMsg), ref _tipMsg, value);
        }

        private bool _paySuccess;

        public bool PaySuccess
        {
            get => _paySuccess;
            set => Set(nameof(PaySuccess), ref _paySuccess, value);
        }

        /// <summary>
        /// Holds the scanned barcode and the amount for mobile or member payment;
        /// AfterViewLoadedInit rebuilds it each time the view loads.
        /// </summary>
        private MobilePayingModel _mobilePayingModel;

        public MobilePayingModel MobilePayingModel
        {
            get => _mobilePayingModel;
            set => Set(nameof(MobilePayingModel), ref _mobilePayingModel, value);
        }

        private string _queryCountDownMsg;

        public string QueryCountDownMsg
        {
            get => _queryCountDownMsg;
            set => Set(nameof(QueryCountDownMsg), ref _queryCountDownMsg, value);
        }

        private string _closeCountDownMsg;

        public string CloseCountDownMsg
        {
            get => _closeCountDownMsg;
            set => Set(nameof(CloseCountDownMsg), ref _closeCountDownMsg, value);
        }

        /// <summary>
        /// Null until a mobile order is created successfully; each success disposes and replaces
        /// it, and SetDialogResult cancels it to end polling.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private BookTableModel _bookTableModel;
        private string _inputMoney;

        public BookTableModel BookTableModel
        {
            get => _bookTableModel;
            set => Set(nameof(BookTableModel), ref _bookTableModel, value);
        }

        public string InputMoney
        {
            get => _inputMoney;
            set => Set(nameof(InputMoney), ref _inputMoney, value);
        }

        /// <summary>
        /// Writes the parameter straight into the box, replacing whatever was typed, then refocuses
        /// it.
        /// </summary>
        public ICommand PresetMoneyCommand => new RelayCommand<string>(SetMoneyTextBoxText);

        /// <summary>
        /// Only acts for manual-amount payment; CreateNotesPayOrder returns at once for the other
        /// payment types.
        /// </summary>
        public ICommand SureCommand => new RelayCommand(CreateNotesPayOrder);

        public ICommand NumberClickCommand => new RelayCommand<string>((number) =>
        {
            var text = GetMoneyTextBoxText();
            //小数限制个数
            if (text.ContainsIgnoreCase(PointString))
            {
                // The substring starts at the point itself, so it holds at most Digits characters
                // before a digit is refused: "12.5" gives ".5" (length 2) and accepts another
                // digit, giving "12.55", whose ".55" (length 3) blocks any more.
                if (text.Substring(text.IndexOf(PointString)).Length > Digits)
                {
                    return;
                }
            }

            SetMoneyTextBoxText(text + number);
        });

        public ICommand PointClickCommand => new RelayCommand(() =>
        {
            var text = GetMoneyTextBoxText();
            // An empty box becomes "0." so the amount never starts with a bare point.
            if (string.IsNullOrEmpty(text))
            {
                SetMoneyTextBoxText("0.");
                return;
            }

            // A second point is ignored; the box only gets focus back.
            if (text.ContainsIgnoreCase("."))
            {
                SetMoneyTextBoxFocus();
                return;
            }


            SetMoneyTextBoxText(text + ".");
        });

        public ICommand ClearClickCommand => new RelayCommand(() => { SetMoneyTextBoxText(string.Empty); });

        public ICommand PayTypeRadioButtonCommand => new RelayCommand((() =>
        {
            TipMsg = string.Empty;
            var view = GetView<SettlementWindow>();
            var inputMoneyTextBox = view.InputMoneyTextBox;
            var barCodeTextBox = view.BarCodeTextBox;
            // Mobile and member payment both charge the full amount due, so the box is filled and
            // locked and the barcode box takes focus for the scanner.
            if (view.MobilePayRadioButton.IsChecked == true ||
                view.MemberPayRadioButton.IsChecked == true)
            {
                PayTypeChinese = view.MobilePayRadioButton.IsChecked == true
                    ? view.MobilePayRadioButton.Content.ToString()
                    : view.MemberPayRadioButton.Content.ToString();
                // A null WaitingPayMoney shows as 0, and the invariant culture keeps "." as the
                // separator the keypad expects.
                SetMoneyTextBoxText(BookTableModel.LocalOrder.WaitingPayMoney.GetValueOrDefault()
                    .ToString(CultureInfo.InvariantCulture));
                inputMoneyTextBox.IsReadOnly = true;
                barCodeTextBox.Focus();
            }
            else if (view.NotesPayRadioButton.IsChecked == true)
            {
                PayTypeChinese = view.NotesPayRadioButton.Content.ToString();
                // Manual entry starts empty and editable, so the cashier types what the customer
                // hands over.
                InputMoney = null;
                inputMoneyTextBox.IsReadOnly = false;
                SetMoneyTextBoxFocus();
            }
        }));

        public ICommand CloseCommand => new RelayCommand((() => { SetDialogResult(false); }));

        internal void AfterViewLoadedInit()
        {
            // Clears leftover payment state, because the same view model can be shown again for a
            // new attempt.
            BookTableModel.LocalOrder.GiveMoney = 0;
            InputMoney = null;
            PaySuccess = false;
            MobilePayingModel = new MobilePayingModel()
            {
                BarCodeArgs = new BarCodeArgs(),
                PayAmount = BookTableModel.LocalOrder.WaitingPayMoney.GetValueOrDefault()
            };

            var view = GetView<SettlementWindow>();
            view.BarCodeTextBox.FocusEnd();
        }

        internal void CreateNotesPayOrder()
        {
            var view = GetView<SettlementWindow>();
            // The keypad and Sure button can fire on any payment type, and only manual entry is
            // handled here.
            if (view == null || view.NotesPayRadioButton.IsChecked != true)
            {
                return;
            }
            //校验付款金额不能低于应付金额

            if (decimal.TryParse(InputMoney, out var money))
            {
                // With 58.00 due, an entry of 50 is refused with a warning showing 58.00, while
                // 100 passes; if WaitingPayMoney is null the comparison is false and the order
                // proceeds.
                if (money < BookTableModel.LocalOrder.WaitingPayMoney)
                {
                    Application.Current.ShowWarning("付款金额不足," +
                                                    $"待收金额为{BookTableModel.LocalOrder.WaitingPayMoney}");
                    return;
                }
            }
            else
            {
                //当无付款金额时,不处理
                Application.Current.ShowWarning("请输入顾客的付款金额.");
                return;
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    // The payment line sends WaitingPayMoney, not the typed amount, with payType
                    // 11 and an empty authCode.
                    IList<object> payList = new List<object>
                    {
                        new
                        {
                            mallOrderSn = BookTableModel.RemoteOrder.Id,
                            pay = BookTableModel.LocalOrder.WaitingPayMoney,
                            //当竹签多次使用的时,需按钱收款
                            payType = 11,
                            authCode = string.Empty
                        }
                    };
                    //用于支付
                    var input = new GatewayInputDto(ServicesEnum.Pos)
                    {
                        action = "v1/MallPayOrder/toPay",
                        privateData = new
                        {
                            payList = payList,
                        }
                    };
                    var gatewayOutput = _httpUtils.JsonInvoke<object>(input);
                    if (!gatewayOutput.IsOk())
                    {
                        // Failures appear in TipMsg inside the dialog rather than in a message
                        // box, so the cashier can retry.
                        TipMsg = gatewayOutput.UserFriendlyException();
                    }
                    else
                    {
                        // Blocks this worker thread for about two seconds while the countdown
                        // runs, then closes the dialog.
                        ShowSuccessPanel();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"SettlementWindowViewModel.CreateNotesPayOrder:{ex.Message}", ex);
                    TipMsg = ex.Message;
                }
                finally
                {
                    Working = false;
                    // Controls must be touched on the UI thread, so refocusing the amount box is
                    // sent through the dispatcher.
                    App.Dispatcher.Invoke(SetMoneyTextBoxFocus);
                }
            });
        }

        internal void CreateMobilePayOrder()
        {
            // Without a scanned code no request is made; the prompt asks for a scan.
            if (string.IsNullOrEmpty(MobilePayingModel.BarCodeArgs.BarCode))
            {
                TipMsg = "请扫描顾客的付款码";
                return;
            }

            var code = MobilePayingModel.BarCodeArgs.BarCode;
            // The code is copied and then cleared, so the next scan starts empty and a failed code
            // is not resent by accident.
            MobilePayingModel.BarCodeArgs.BarCode = string.Empty;

            //当选移动支付时,action会改变
            var action = this.GetView<SettlementWindow>().MobilePayRadioButton.IsChecked == true
                ? "v1/MallPayOrder/toPay"
                : "member/memberPay";
            var payType = this.GetView<SettlementWindow>().MobilePayRadioButton.IsChecked == true ? 17 : 99;
            // The task is created unstarted so the polling continuation is attached before it
            // runs; it is started at the end of this method.
            var createOrderTask = new Task<bool>(() =>
            {
                try
                {
                    Working = true;
                    IList<object> payList = new List<object>
                    {
                        new
                        {
                            mallOrderSn = BookTableModel.RemoteOrder.Id,
                            pay = BookTableModel.LocalOrder.WaitingPayMoney,
                            payType,
                            authCode = code
                        }
                    };
                    var input = new GatewayInputDto(ServicesEnum.Pos)
                    {
                        action = action,
                        privateData = new
                        {
                            payList = payList,
                        }
                    };
                    _logger.Info($"正在创建订单,类型:{MobilePayingModel.BarCodeArgs.PayType}");
                    TipMsg = $"正在创建订单,请等待服务器响应...";
                    // dynamic lets the reply's data.success and data.resultMsg be read without a
                    // response type; a missing member throws and lands in the catch block, which
                    // returns false.
                    var jsonMsgRet = _httpUtils.JsonInvoke<dynamic>(input);
                    if (!jsonMsgRet.IsOk())
                    {
                        TipMsg = jsonMsgRet.UserFriendlyException();
                        return false;
                    }

                    if (jsonMsgRet.data.success)
                    {
                        TipMsg = $"订单已创建,正在查询支付结果...";
                        //用于创建线程中断取消任务
                        _cancellationTokenSource?.Dispose();
                        _cancellationTokenSource = new CancellationTokenSource();
                        return true;
                    }
                    else
                    {
                        TipMsg = jsonMsgRet.data.resultMsg;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.Message, ex);
                    TipMsg = ex.Message;
                    return false;
                }
                finally
                {
                    Working = false;
                    App.Dispatcher.Invoke(SetMoneyTextBoxFocus);
                }
            });

            //查询操作,因主界面阻塞,开一个线程用于查询支付结果
            createOrderTask.ContinueWith(createOrderTaskRet =>
            {
                try
                {
                    Working = true;
                    // A failed creation skips polling; the finally block still clears Working and
                    // refocuses the amount box.
                    if (!createOrderTaskRet.Result)
                    {
                        return;
                    }

                    var input = new GatewayInputDto(ServicesEnum.Pos)
                    {
                        action = "v1/MallPayOrder/queryPay",
                        privateData = new
                        {
                            mallOrderSn = BookTableModel.RemoteOrder.Id
                        }
                    };
                    // Up to 185 rounds of one request and a one-second sleep each, so polling
                    // lasts a little over three minutes plus request time.
                    var second = 185f;
                    while (!_cancellationTokenSource.IsCancellationRequested && second > 0)
                    {
                        // Shows one less than the remaining rounds, so the first round displays
                        // 184.
                        QueryCountDownMsg = $"{(second - 1)}秒";
                        var queryPayMsgRet =
                            _httpUtils.JsonInvoke<MallPayOrderQueryPayResDto>(input);
                        //当剩余时间未减为0,线程已中断,则终止
                        //用于以下情况,剩余时间不足不再请求但线程未退出,导致异常抛出
                        if (_cancellationTokenSource.IsCancellationRequested)
                        {
                            // A close during the request cancels the source, and this check stops
                            // the loop before it touches a dialog that is already closed.
                            return;
                        }

                        // A failed query still uses up a round, so network errors count toward the
                        // timeout.
                        if (!queryPayMsgRet.IsOk())
                        {
                            Thread.Sleep(1000);
                            second--;
                            continue;
                        }

                        if (queryPayMsgRet.data.Success)
                        {
                            // Cancelling first stops any further polling before the success panel
                            // runs its own close countdown.
                            _cancellationTokenSource.Cancel();
                            ShowSuccessPanel();
                            return;
                        }

                        Thread.Sleep(1000);
                        second--;
                    }

                    // Rounds ran out with no success and no close, so only the timeout is
                    // reported; a cancelled poll leaves TipMsg alone.
                    if (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        TipMsg = "查询支付结果超时";
                    }
                }
                catch (WebException webException)
                {
                    // Network failures report the WebException status with the message; polling
                    // ends and the cashier has to scan again.
                    _logger.Error($"SettlementWindowViewModel.CreateMobilePayOrder:{webException.Message}",
                        webException);
                    TipMsg =
                        $"网络请求失败,{webException.Status} {webException.Message}";
                }
                catch (Exception ex)
                {
                    _logger.Error($"SettlementWindowViewModel.CreateMobilePayOrder:{ex.Message}", ex);
                    TipMsg = ex.Message;
                }
                finally
                {
                    Working = false;
                    App.Dispatcher.Invoke(SetMoneyTextBoxFocus);
                }
            });
            createOrderTask.Start();
        }

        private void ShowSuccessPanel()
        {
            // PaySuccess and the storyboard need the UI thread; the storyboard is skipped if the
            // resource is not a Storyboard.
            Application.Current.Dispatcher.Invoke(() =>
            {
                PaySuccess = true;
                var storyboard = this.GetView<SettlementWindow>().FindResource("PaySuccessStoryboard") as Storyboard;
                storyboard?.Begin();
            });

            // Shows 2, then 1, each for one second on the calling thread, then closes, for about
            // two seconds in all.
            var closeCountdown = 2;
            while (closeCountdown >= 1)
            {
                CloseCountDownMsg = $"{closeCountdown}秒后关闭";
                closeCountdown--;
                Thread.Sleep(1000);
            }

            SetDialogResult(true);
        }

        internal void SetMoneyTextBoxFocus()
        {
            var view = this.GetView<SettlementWindow>();
            // Re-enables the container and the box in case they were disabled, then puts the caret
            // at the end of the text.
            view.RootBorder.IsEnabled = true;
            view.InputMoneyTextBox.IsEnabled = true;
            view.InputMoneyTextBox.FocusEnd();
        }

        private void SetMoneyTextBoxText(string text)
        {
            // Writes the box directly rather than through InputMoney, then refocuses it so keypad
            // input continues.
            this.GetView<SettlementWindow>().InputMoneyTextBox.Text = text;
            SetMoneyTextBoxFocus();
        }

        private string GetMoneyTextBoxText()
        {
            return this.GetView<SettlementWindow>().InputMoneyTextBox.Text;
        }

        private void SetDialogResult(bool dialogResult)
        {
            // Cancelling first ends any pay-result polling before the window closes, whether the
            // close follows success or the user.
            _cancellationTokenSource?.Cancel();
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Runs on the UI thread through the dispatcher, because this method is also
                    // called from worker threads.
                    base.SetDialogResult(dialogResult);
                }
                catch (InvalidOperationException)
                {
                    /*
                    * 1.支付成功弹窗倒计时2秒后自动关闭
                    * 2.用户单击窗口右上角的关闭按钮进行关闭 SetDialogResult 抛出异常
                    * 该情况属正常关闭弹窗
                    */
                }
            });
        }
    }
}
