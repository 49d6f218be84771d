/*
 * Backs the dialog for returning a dish from a table's order. It fills the reason, refund-method
 * and back-to-stock choices, lets the quantity move between 1 and the selected group's count, and
 * submits the return. AfterViewLoadedInit must run first, because it sets the starting Number and
 * GoodsName from SelectedBookTableModel.LocalOrder.SelectedGoodsGroup, which the commands and
 * ExecuteSure read again later. ExecuteSure runs off the calling thread and picks one of two
 * backend calls by whether the selected goods are already paid: unpaid goods go through a gateway
 * action, and paid goods go to a refund endpoint that also carries a money amount. Success closes
 * the dialog with true, and failures are shown as error messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.EventArgs;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views;
using DravaLio.WinPos.Views.OrderSheet;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp;
using Abp.Dependency;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using Newtonsoft.Json;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    /// <summary>
    /// Registered as transient, so each dialog resolves a fresh instance whose option lists start
    /// empty.
    /// </summary>
    public class RefundGoodsWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies StoreId and DeviceId for the paid-goods refund request in ExecuteSure.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        private BookTableModel _selectedBookTableModel;
        /// <summary>
        /// The option lists and their selections are filled in AfterViewLoadedInit; the string
        /// selections are sent to the server as display text.
        /// </summary>
        private ObservableCollection<string> _reasons = new ObservableCollection<string>();
        private string _selectedReason;
        private ObservableCollection<string> _refundMethods = new ObservableCollection<string>();
        private string _selectedRefundMethod;
        private ObservableCollection<string> _backToTypes = new ObservableCollection<string>();
        private string _selectedBackToType;
        /// <summary>
        /// Quantity to return: ReduceCommand keeps it at least 1, and AddCommand keeps it at or
        /// below the group's count.
        /// </summary>
        private int _number;
        private string _goodsName;

        public RefundGoodsWindowViewModel(HttpUtils httpUtils,
            ILogger logger,
            IMemoryCache memoryCache)
        {
            _httpUtils = httpUtils;
            _logger = logger;
            _memoryCache = memoryCache;
        }

        public BookTableModel SelectedBookTableModel
        {
            get => _selectedBookTableModel;
            set => Set(nameof(SelectedBookTableModel), ref _selectedBookTableModel, value);
        }

        public ObservableCollection<string> Reasons
        {
            get => _reasons;
            set => Set(nameof(Reasons), ref _reasons, value);
        }

        public string SelectedReason
        {
            get => _selectedReason;
            set => Set(nameof(SelectedReason), ref _selectedReason, value);
        }

        public ObservableCollection<string> RefundMethods
        {
            get => _refundMethods;
            set => Set(nameof(RefundMethods), ref _refundMethods, value);
        }

        public string SelectedRefundMethod
        {
            get => _selectedRefundMethod;
            set => Set(nameof(SelectedRefundMethod), ref _selectedRefundMethod, value);
        }

        public ObservableCollection<string> BackToTypes
        {
            get => _backToTypes;
            set => Set(nameof(BackToTypes), ref _backToTypes, value);
        }

        public string SelectedBackToType
        {
            get => _selectedBackToType;
            set => Set(nameof(SelectedBackToType), ref _selectedBackToType, value);
        }

        public int Number
        {
            get => _number;
            set => Set(nameof(Number), ref _number, value);
        }

        public string GoodsName
        {
            get => _goodsName;
            set => Set(nameof(GoodsName), ref _goodsName, value);
        }

        /// <summary>
        /// Submits the return; the dialog stays open on failure so the user can change the inputs
        /// and try again.
        /// </summary>
        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(()=>
        {
            GetView<RefundGoodsWindow>().DialogResult = false;
        });

        //add number
        public ICommand AddCommand => new RelayCommand(()=>
        {
            var selectedGoodsGroup = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup;
            // When IsNullSetMealGroup is true the limit is the single goods model's GoodsCount,
            // otherwise the whole group's Num; the same choice sets the starting Number in
            // AfterViewLoadedInit.
            var maxReduceNumber = selectedGoodsGroup.IsNullSetMealGroup
                ? selectedGoodsGroup.SelectedGoodsModel.GoodsCount
                : selectedGoodsGroup.Num;
            // With a limit of 3 and Number already 3, Number+1 is 4 and fails the check, so Number
            // stays 3 and the message shows 3 as the maximum.
            if (Number+1 <= maxReduceNumber)
            {
                Number++;
            }
            else
            {
                Application.Current.ShowInformation($"退菜的最大数量为{maxReduceNumber}");
            }
        });

        //reduce number
        public ICommand ReduceCommand => new RelayCommand(()=>
        {
            // Decrements stop at 1, so a return always covers at least one item; no message is
            // shown at the floor.
            if(Number-1>=1)
            {
                Number--; 
            }
        });

        internal void ExecuteSure()
        {
            // The HTTP calls block, so they run on a thread-pool task; Working is raised for the
            // whole call and cleared in finally even when an exception is thrown.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    string orderType;
                    string setSerialNum = null;
                    string mallCommondity = null;
                    var selectedGoodsGroup = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup;
                    // A non-blank SetMealId sends the request as a combo identified by the group's
                    // SerialNum; otherwise the single goods model's Id and MallCommondity are
                    // sent, and setSerialNum or mallCommondity stays null.
                    if (!string.IsNullOrWhiteSpace(selectedGoodsGroup.SetMealId))
                    {
                        orderType = "combo";
                        setSerialNum = selectedGoodsGroup.SerialNum;
                    }
                    else
                    {
                        mallCommondity = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel.Id;
                        orderType = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel
                            .MallCommondity;
                    }

                    // The goods model's IsPay flag picks the backend: unpaid goods only need the
                    // gateway return action, while paid goods need a refund request with money
                    // amounts.
                    if (!SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel.IsPay)
                    {
                        // goodReturnWarehouse is "1" only when SelectedBackToType equals the first
                        // BackToTypes text exactly, so this literal must match the one added in
                        // AfterViewLoadedInit.
                        var input = new GatewayInputDto(ServicesEnum.Pos)
                        {
                            action = "v1/MallPayOrder/returnCommodity",
                            privateData = new
                            {
                                mallOrderSn = SelectedBookTableModel.RemoteOrder.Id,
                                orderType,
                                mallCommondity,
                                setSerialNum,
                                num = Number,
                                reason = SelectedReason,
                                goodReturnWarehouse = SelectedBackToType == "商品回库" ? "1" : "0"
                            }
                        };
                        var jsonMsgRet = _httpUtils.JsonInvoke<object>(input);
                        // A non-ok reply shows the server's message and leaves the dialog open;
                        // only success closes it with true.
                        if (!jsonMsgRet.IsOk())
                        {
                            Application.Current
                                .ShowError(jsonMsgRet.UserFriendlyException());
                        }
                        else
                        {
                            SetDialogResult(true);
                        }
                    }
                    else
                    {
                        var refundGoods =
                            SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel;
                        var goodList = new List<object>
                        {
                            new
                            {
                                // targetId carries the goods model's MallCommondity value, and
                                // count is the chosen quantity.
                                targetId = refundGoods.MallCommondity,
                                count = Number
                            }
                        };
                        // refundMoney and paymentMoney are both Number times UnitDiscountedPrice:
                        // returning 3 items at 12.50 sends 37.50 in each.
                        var input = new
                        {
                            shopId = _memoryCache.StoreId,
                            deviceId = _memoryCache.DeviceId,
                            refundParam = new
                            {
                                mallOrderSn = SelectedBookTableModel.RemoteOrder.Id,
                                refundMoney = Number * refundGoods.UnitDiscountedPrice,
                                openId = "wm2020",
                                isBackStore = SelectedBackToType == "商品回库" ? "1" : "0",
                                refundMethod = SelectedRefundMethod
                            },
                            mallRefundOrderDetails = new List<object>
                            {
                                new
                                {
                                    mallOrderDetailSn = refundGoods.PayOderDetailId,
                                    goodsName = refundGoods.Id,
                                    num = Number,
                                    reason = SelectedReason,
                                    paymentMoney = Number * refundGoods.UnitDiscountedPrice
                                }
                            },
                            goodList = goodList
                        };
                        // The endpoint is built from the GatewayHost app setting plus a fixed
                        // path, unlike the unpaid branch, which names only a gateway action.
                        var api = ConfigurationManager.AppSettings["GatewayHost"] +
                                  "dravalio-order/v1/refund/returnDishes";
                        var jsonMsgRet = _httpUtils.JsonInvoke<object>(api, input);
                        if (!jsonMsgRet.IsOk())
                        {
                            Application.Current
                                .ShowError(jsonMsgRet.UserFriendlyException());
                        }
                        else
                        {
                            SetDialogResult(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a null in the SelectedBookTableModel chain, is
                    // logged and shown, and the finally block still clears Working.
                    _logger.Error($"RefundGoodsWindowViewModel.ExecuteSure Exception:{ex.Message}", ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        internal void AfterViewLoadedInit()
        {
            // Options are appended rather than replaced, so each call to this method adds another
            // full set of entries to each list.
            Reasons.Add("太难吃");
            Reasons.Add("未按照要求制作");
            Reasons.Add("发现异物");
            Reasons.Add("不新鲜");
            Reasons.Add("上菜慢");
            Reasons.Add("多点");
            Reasons.Add("错点");
            Reasons.Add("其他");
            // The reason defaults to the last entry, while the refund method and back-to-stock
            // choice default to their first entries.
            SelectedReason = Reasons.LastOrDefault();

            RefundMethods.Add("原路返回");
            RefundMethods.Add("退现金");
            SelectedRefundMethod = RefundMethods.FirstOrDefault();

            BackToTypes.Add("商品回库");
            BackToTypes.Add("不需要回库");
            SelectedBackToType = BackToTypes.FirstOrDefault();

            var selectedGoodsGroup = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup;
            // The quantity starts at its maximum, so AddCommand refuses further increments until
            // ReduceCommand lowers it.
            Number = selectedGoodsGroup.IsNullSetMealGroup
                ? selectedGoodsGroup.SelectedGoodsModel.GoodsCount
                : selectedGoodsGroup.Num;
            // A set-meal group shows its SetMealName behind a bracketed prefix; a plain item shows
            // the goods model's Name.
            GoodsName = selectedGoodsGroup.IsNullSetMealGroup
                ? selectedGoodsGroup.SelectedGoodsModel.Name
                : "【套】" + selectedGoodsGroup.SetMealName;
        }
    }
}
