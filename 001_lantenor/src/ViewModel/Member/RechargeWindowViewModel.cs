/*
 * Drives the member recharge dialog. The user picks a preset or types an amount, and a
 * property-changed handler looks up the gift rule fetched by QueryMemberActivityAsync to derive
 * the bonus and the total credited. Confirming validates the amount and pay method, then runs two
 * chained background tasks. The first creates the recharge order through one of two gateway paths
 * chosen by the selected radio button, and its continuation polls member/rechargeQuery about once
 * a second until the order reports a final status or the attempts run out. Progress and errors
 * reach the user through TipMsg and message boxes.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto.Member;
using DravaLio.Infrastructure.Func.Security;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Member;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using Abp.Extensions;
using Newtonsoft.Json;

namespace DravaLio.WinPos.ViewModel.Member
{
    /// <summary>
    /// Transient registration gives each dialog fresh amount state and an empty preset list.
    /// </summary>
    public class RechargeWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        private readonly IMemoryCache _memoryCache;

        public RechargeWindowViewModel(HttpUtils httpUtils, ILogger logger, IMemoryCache memoryCache)
        {
            _httpUtils = httpUtils;
            _logger = logger;
            _memoryCache = memoryCache;
        }

        private decimal? _inputMoney;
        private decimal? _giveMoney;
        /// <summary>
        /// Derived total, written only by the InputMoney and GiveMoney setters.
        /// </summary>
        private decimal? _actualReceiptMoney;
        private MemberItem _selectedMember;
        private string _tipMsg;
        /// <summary>
        /// Preset amounts, filled by AfterViewLoadedInit and empty before then.
        /// </summary>
        private ObservableCollection<decimal> _preMoney = new ObservableCollection<decimal>();
        private decimal? _selectedPreMoney;
        /// <summary>
        /// Gift rules from the gateway; while this is still null the handler gives no bonus.
        /// </summary>
        private GetRuleResDto _getRuleResDto;
        private string _barCode;

        public decimal? InputMoney
        {
            get => _inputMoney;
            set
            {
                Set(() => InputMoney, ref _inputMoney, value);
                // Recomputes the total on every change, e.g. 500 in plus 50 given gives 550;
                // clearing either side clears the total.
                ActualReceiptMoney = _giveMoney == null || _inputMoney == null ? null : _inputMoney + _giveMoney;
            }
        }

        public decimal? GiveMoney
        {
            get => _giveMoney;
            set
            {
                Set(() => GiveMoney, ref _giveMoney, value);
                // Same recomputation as in InputMoney, so the total follows whichever side changed
                // last.
                ActualReceiptMoney = _giveMoney == null || _inputMoney == null ? null : _inputMoney + _giveMoney;
            }
        }

        public decimal? ActualReceiptMoney
        {
            get => _actualReceiptMoney;
            set => Set(() => ActualReceiptMoney, ref _actualReceiptMoney, value);
        }

        public MemberItem SelectedMember
        {
            get => _selectedMember;
            set => Set(() => SelectedMember, ref _selectedMember, value);
        }

        public string TipMsg
        {
            get => _tipMsg;
            set => Set(() => TipMsg, ref _tipMsg, value);
        }

        public ObservableCollection<decimal> PreMoney
        {
            get => _preMoney;
            set => Set(() => PreMoney, ref _preMoney, value);
        }

        public decimal? SelectedPreMoney
        {
            get => _selectedPreMoney;
            set => Set(() => SelectedPreMoney, ref _selectedPreMoney, value);
        }

        public GetRuleResDto GetRuleResDto
        {
            get => _getRuleResDto;
            set => Set(() => GetRuleResDto, ref _getRuleResDto, value);
        }

        public string BarCode
        {
            get => _barCode;
            set
            {
                // Assigns the field directly and raises the notification on every set, including
                // when the value is unchanged.
                _barCode = value;
                RaisePropertyChanged(nameof(BarCode));
            }
        }

        /// <summary>
        /// Subscribes the handler that turns preset selections and typed amounts into InputMoney
        /// and GiveMoney; until this runs, choosing an amount derives no bonus.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            PreMoney.Add(200);
            PreMoney.Add(500);
            PreMoney.Add(1000);
            PreMoney.Add(2000);
            PreMoney.Add(5000);
            PreMoney.Add(10000);
            PropertyChanged += RechargeWindowViewModel_PropertyChanged;
        }

        /// <summary>
        /// Fetches the gift rules. The action travels in the input object with an empty
        /// privateData, while the store id alone is passed as the separate payload. A failed
        /// response shows the message and keeps whatever rules were stored before.
        /// </summary>
        internal void QueryMemberActivityAsync()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var input = new GatewayInputDto
                    {
                        action = "member/recharge/gift/getRule",
                        privateData = new { }
                    };
                    var privateData = _memoryCache.StoreId;
                    var output = _httpUtils.JsonInvoke<GetRuleResDto>(input, privateData);
                    if (!output.IsOk())
                    {
                        Application.Current.ShowError(output.UserFriendlyException());
                        return;
                    }

                    // Only the data is stored; an amount already entered is not re-evaluated until
                    // InputMoney changes again.
                    GetRuleResDto = output.data;
                }
                catch (Exception e)
                {
                    _logger.Error("RechargeWindowViewModel.QueryMemberActivityAsync Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        internal void RechargeAsync()
        {
            // The scanned code is captured and the box cleared at once, so the next scan starts
            // empty even if this attempt fails validation.
            var payCode = BarCode;
            BarCode = null;
            TipMsg = null;
            if (InputMoney == null)
            {
                Application.Current.ShowWarning("请选择或输入充值金额.");
                BarcodeTextBoxFocusEnd();
                return;
            }

            var view = GetView<RechargeWindow>();
            // The test compares with false, so a button whose IsChecked is null does not count as
            // unchecked here.
            if (view.MobilePayRadioButton.IsChecked == false && view.NotesPayRadioButton.IsChecked == false)
            {
                Application.Current.ShowWarning("请选择充值方式.");
                BarcodeTextBoxFocusEnd();
                return;
            }

            // A checked mobile button selects 17; otherwise, having passed the check above, the
            // notes button selects 11.
            var payType = view.MobilePayRadioButton.IsChecked == true ? 17 : 11;
            // Only the mobile path needs a scanned code; the notes path never reads payCode.
            if (payType == 17 && string.IsNullOrEmpty(payCode))
            {
                Application.Current.ShowWarning("请扫描顾客的支付条码.");
                BarcodeTextBoxFocusEnd();
                return;
            }

            // Created unstarted so the continuation can be attached before Start at the end of
            // this method. It returns the order number to poll, or null on any failure, which
            // tells the continuation to stop.
            var taskCreateOrder = new Task<string>(() =>
            {
                try
                {
                    Working = true;
                    TipMsg = "正在创建支付订单...";
                    switch (payType)
                    {
                        case 11:
                        {
                            var privateData = new
                            {
                                storeId = _memoryCache.StoreId,
                                payType = 11,
                                memberId = SelectedMember.MemberId,
                                memberMoney = InputMoney.GetValueOrDefault()
                            };
                            var input = new GatewayInputDto
                            {
                                action = "member/cashRecharge",
                                privateData = new { }
                            };
                            // Two-step path: member/cashRecharge first yields an order number and
                            // a sign string, and the first eight characters of sign become the
                            // DesUtils key for the payload sent with member/recharge. A sign
                            // shorter than eight characters throws here, so the catch below
                            // returns null.
                            var outputCashRecharge = _httpUtils.JsonInvoke<dynamic>(input, privateData);
                            string orgOrderNum = outputCashRecharge.data.orderNum;
                            string sign = outputCashRecharge.data.sign;
                            var reqContent = DesUtils.Encode(
                                JsonConvert.SerializeObject(new
                                {
                                    orgOrderNum = orgOrderNum,
                                    memberRecharge = InputMoney.GetValueOrDefault(),
                                    timestamp = DateTimeExtend.TimeStamp(DateTime.Now),
                                    version = "1.0.0"
                                }),
                                sign.Substring(0, 8));
                            // The encoded text is Base64-encoded from its UTF-8 bytes and sent as
                            // datastr alongside the plain fields.
                            var datastr = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(reqContent));
                            var privateData2 = new
                            {
                                storeId = _memoryCache.StoreId,
                                payType = 11,
                                memberId = SelectedMember.MemberId,
                                memberMoney = InputMoney.GetValueOrDefault(),
                                datastr = datastr
                            };
                            var input2 = new GatewayInputDto
                            {
                                action = "member/recharge",
                                privateData = new { }
                            };
                            var outputRecharge = _httpUtils.JsonInvoke<RechargeResDto>(input2, privateData2);
                            if (!outputRecharge.IsOk())
                            {
                                TipMsg = outputRecharge.UserFriendlyException();
                                Application.Current.ShowError(outputRecharge.UserFriendlyException());
                                BarcodeTextBoxFocusEnd();
                                return null;
                            }

                            TipMsg = "正在查询支付结果...";

                            return outputRecharge.data.OrderNum;
                        }
                        case 17:
                        {
                            var privateData = new
                            {
                                storeId = _memoryCache.StoreId,
                                shopId = _memoryCache.StoreId,
                                payType = payType,
                                authCode = payCode ?? "",
                                memberId = SelectedMember.MemberId,
                                memberMoney = InputMoney.GetValueOrDefault().ToString(CultureInfo.InvariantCulture)
                            };

                            var input = new GatewayInputDto
                            {
                                action = "member/recharge",
                                privateData = new { }
                            };
                            var output = _httpUtils.JsonInvoke<RechargeResDto>(input, privateData);
                            if (!output.IsOk())
                            {
                                TipMsg = output.UserFriendlyException();
                                Application.Current.ShowError(output.UserFriendlyException());
                                BarcodeTextBoxFocusEnd();
                                return null;
                            }

                            TipMsg = "正在查询支付结果...";

                            return output.data.OrderNum;
                        }
                        default:
                            // Not reached with the two values chosen above; if it were, the catch
                            // would turn it into a null result.
                            throw new ArgumentOutOfRangeException("payType");
                    }
                }
                catch (Exception e)
                {
                    TipMsg = e.Message;
                    _logger.Error("RechargeWindowViewModel.RechargeAsync Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                    BarcodeTextBoxFocusEnd();
                    return null;
                }
                finally
                {
                    Working = false;
                }
            });

            // Runs after the first task however it ends. That task catches its own exceptions, so
            // Result yields either the order number or null instead of throwing.
            taskCreateOrder.ContinueWith(createOrderTaskRet =>
            {
                try
                {
                    Working = true;
                    var monitorResult = createOrderTaskRet.Result;
                    if (string.IsNullOrEmpty(monitorResult))
                    {
                        //不进行查询
                        return;
                    }

                    var privateData = new
                    {
                        storeId = _memoryCache.StoreId,
                        orderNum = monitorResult
                    };
                    var input = new GatewayInputDto
                    {
                        action = "member/rechargeQuery",
                        privateData = new { }
                    };

                    // Polls up to 185 times with a one-second sleep between attempts, which means
                    // roughly three minutes plus request time before timing out. Failed responses
                    // are retried the same way as pending ones.
                    for (var span = 185; span > 0; span--)
                    {
                        var output = _httpUtils.JsonInvoke<RechargeQueryResDto>(input, privateData);
                        if (!output.IsOk())
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        // Status 2 reports success and closes the dialog with true, and 3 reports
                        // the order revoked and closes it with false; any other value keeps
                        // polling.
                        switch (output.data.Status)
                        {
                            case 2:
                            {
                                Application.Current.ShowSuccess("充值成功!");
                                SetDialogResult(true);
                                return;
                            }
                            case 3:
                            {
                                Application.Current.ShowError("充值失败,订单被撤销!");
                                SetDialogResult(false);
                                return;
                            }
                            default:
                            {
                                Thread.Sleep(1000);
                                continue;
                            }
                        }
                    }

                    // Reached only when no attempt returned status 2 or 3; the dialog stays open.
                    TipMsg = "查询支付结果超时";
                    Application.Current.ShowError("查询支付结果超时!");
                }
                catch (WebException webExcep)
                {
                    _logger.Error("RechargeWindowViewModel.RechargeAsync:" + webExcep.Message, webExcep);
                    // For network failures the WebException status name is shown instead of its
                    // message.
                    TipMsg = $"{webExcep.Status}";
                    Application.Current.ShowError($"{webExcep.Status}");
                    BarcodeTextBoxFocusEnd();
                }
                catch (Exception e)
                {
                    _logger.Error("RechargeWindowViewModel.RechargeAsync:" + e.Message, e);
                    TipMsg = e.Message;
                    Application.Current.ShowError(e.Message ?? "");
                    BarcodeTextBoxFocusEnd();
                }
                finally
                {
                    Working = false;
                }
            });

            taskCreateOrder.Start();
        }

        /// <summary>
        /// Switching to mobile pay clears, enables and focuses the barcode box for a scan;
        /// switching to notes pay clears and disables it.
        /// </summary>
        public ICommand PayTypeRadioButtonCommand => new RelayCommand(() =>
        {
            TipMsg = null;
            var view = GetView<RechargeWindow>();
            if (view.MobilePayRadioButton.IsChecked == true)
            {
                BarCode = null;
                view.BarcodeTextBox.IsEnabled = true;
                view.BarcodeTextBox.FocusEnd();
            }
            else if (view.NotesPayRadioButton.IsChecked == true)
            {
                BarCode = null;
                view.BarcodeTextBox.IsEnabled = false;
            }
        });

        public ICommand SureCommand => new RelayCommand(RechargeAsync);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });

        /// <summary>
        /// Marshals onto the UI dispatcher because the callers include the background tasks above,
        /// and view controls must be touched on their own thread.
        /// </summary>
        private void BarcodeTextBoxFocusEnd()
        {
            Application.Current.Dispatcher.Invoke(() => { GetView<RechargeWindow>().BarcodeTextBox.FocusEnd(); });
        }

        private void RechargeWindowViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(SelectedPreMoney):
                    // Copying a preset into InputMoney raises this handler again, this time under
                    // the InputMoney case.
                    InputMoney = SelectedPreMoney;
                    break;
                case nameof(InputMoney):
                    // Without an amount or any rules the bonus is 0, so ActualReceiptMoney equals
                    // InputMoney.
                    if (InputMoney == null || GetRuleResDto == null || GetRuleResDto.Details == null || GetRuleResDto.Details.Count == 0)
                    {
                        GiveMoney = 0;
                        break;
                    }

                    // Picks the highest threshold not above the amount: with rules at 200, 500 and
                    // 1000, an input of 800 uses the 500 rule, and an input of 150 finds none and
                    // gives 0.
                    var rule = GetRuleResDto.Details.Where(m => m.Recharge <= InputMoney.Value).OrderByDescending(m => m.Recharge).FirstOrDefault();
                    if (rule == null)
                    {
                        GiveMoney = 0;
                        break;
                    }

                    // Type 0 uses the rule's GiveMoney as a fixed bonus. Type 2 treats it as a
                    // percentage of the rule's threshold rather than of the input, so 800 under a
                    // 500 rule with GiveMoney 10 gives 500 × 0.01 × 10 = 50. Any other type leaves
                    // GiveMoney as it was.
                    switch (GetRuleResDto.Type)
                    {
                        case 0:
                            GiveMoney = rule.GiveMoney;
                            break;
                        case 2:
                            GiveMoney = rule.Recharge * 0.01m * rule.GiveMoney;
                            break;
                    }

                    break;
            }
        }
    }
}
