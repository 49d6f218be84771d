/*
 * Drives a dialog for cancelling a takeaway order with a chosen reason. The caller sets
 * TakeawayOrderItem, and the view binds CancelReason and OtherReason. The confirm command maps the
 * reason to a numeric type and text, then posts the cancellation through HttpUtils on a worker
 * task. The dialog closes with true only when the gateway reports success; failures keep it open
 * and show an error.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Enum;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    public class CancelReasonWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;

        public CancelReasonWindowViewModel(ILogger logger, HttpUtils httpUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
        }

        /// <summary>
        /// Must be set before confirming; its MallPayOrderId identifies the order to cancel.
        /// </summary>
        public TakeawayOrderItem TakeawayOrderItem { get; set; }

        private CancelReasonEnum _cancelReason;
        public CancelReasonEnum CancelReason
        {
            get => _cancelReason;
            set => Set(()=>CancelReason, ref _cancelReason, value);
        }

        private string _otherReason;
        public string OtherReason
        {
            get => _otherReason;
            set => Set(()=>OtherReason, ref  _otherReason, value);
        }

        /// <summary>
        /// 确认取消原因
        /// </summary>
        internal void ExecuteSure()
        {
            // UnKnown means nothing was picked, so no request is sent and the dialog stays open.
            if(CancelReason == CancelReasonEnum.UnKnown)
            {
                Application.Current.ShowError("请选择取消订单的原因");
                return ;
            }
            //reason  原因   1没有配送员接单   2配送员没来取货   3配送员态度太差   4顾客取消订单   5订单填写错误   10000 其他
            Tuple<int, string> returnTuple;
            switch (CancelReason)
            {
                case CancelReasonEnum.Reason1:
                    returnTuple = Tuple.Create(1, "没有配送员接单");
                    break;
                case CancelReasonEnum.Reason2:
                    returnTuple = Tuple.Create(2, "配送员没来取货");
                    break;
                case CancelReasonEnum.Reason3:
                    returnTuple = Tuple.Create(3, "配送员态度太差");
                    break;
                case CancelReasonEnum.Reason4:
                    returnTuple = Tuple.Create(4, "顾客取消订单");
                    break;
                case CancelReasonEnum.Reason5:
                    returnTuple = Tuple.Create(5, "订单填写错误");
                    break;
                case CancelReasonEnum.Reason34:
                    returnTuple = Tuple.Create(34, "配送员让我取消此单");
                    break;
                case CancelReasonEnum.Reason35:
                    returnTuple = Tuple.Create(35, "配送员不愿上门取货");
                    break;
                case CancelReasonEnum.Reason36:
                    returnTuple = Tuple.Create(36, "我不需要配送了");
                    break;
                case CancelReasonEnum.Reason37:
                    returnTuple = Tuple.Create(37, "配送员以各种理由表示无法完成订单");
                    break;
                case CancelReasonEnum.Reason10000:
                    // Example: choosing Reason10000 with no text entered sends type 10000 with the
                    // default other-reason text.
                    var otherReason = OtherReason ?? "其他";
                    returnTuple = Tuple.Create(10000,otherReason);
                    break;
                default:
                    // Reached for any enum value without a case, and thrown on the UI thread
                    // before any request is made.
                    throw new ArgumentOutOfRangeException();
            }

            // Runs off the UI thread so the window stays responsive; Working is raised so the view
            // can show a busy state.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    // The gateway action takes the order id, the reason text and the numeric
                    // reason type chosen above.
                    var inputDto = new GatewayInputDto{ action = "v1/MallPayOrder/cancel",privateData = new { mallPayOrderId = TakeawayOrderItem.MallPayOrderId,reason = returnTuple.Item2,reasonType = returnTuple.Item1 } };
                    var outputDto = _httpUtils.JsonInvoke<OrderListResDto>(inputDto);
                    // On a failed response the dialog is left open so the user can choose again.
                    if (!outputDto.IsOk())
                    {
                        Application.Current.ShowError(outputDto.UserFriendlyException());
                        return;
                    }
                    // SetDialogResult dispatches to the UI thread, which this worker task needs in
                    // order to close the window.
                    SetDialogResult(true);
                }
                catch (Exception ex)
                {
                    // Any exception, including one from a missing TakeawayOrderItem, is logged and
                    // shown rather than escaping the task.
                    _logger.Error($"{nameof(CancelReasonWindowViewModel)}.{nameof(ExecuteSure)} Exception:" + ex.Message,ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    // Cleared on every path, so the busy state never sticks after an error.
                    Working = false;
                }
            });
        }

        /// <summary>
        /// 取消
        /// </summary>
        internal void ExecuteCancel()
        {
            SetDialogResult(false);
        }
        
        /// <summary>
        /// 弹出框按下确认按钮
        /// </summary>
        public ICommand SureClickCommand => new RelayCommand(ExecuteSure);
        
        /// <summary>
        /// 弹出框按下取消按钮
        /// </summary>
        public ICommand CancelClickCommand => new RelayCommand(ExecuteCancel);
        
    }
}
