/*
 * Shows one paid order's detail. QueryBillDetail fetches the order by PayOrderId from the mall
 * order gateway on a background task and assigns Model on the UI dispatcher. RefundCommand refuses
 * refunds for several order statuses. Otherwise it opens the refund dialog modally over the detail
 * view and re-queries when the dialog returns true. The view model is registered as a singleton,
 * so PayOrderId and Model persist between visits and PayOrderId must be set before querying.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Views.Bill;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Bill
{
    public class DetailControlViewModel : RalnetoViewModel, ISingletonDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly CommUtils _commUtils;

        public DetailControlViewModel(
            ILogger logger,
            HttpUtils httpUtils,
            CommUtils commUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _commUtils = commUtils;
        }

        /// <summary>
        /// Sent as the id in the detail request.
        /// </summary>
        public string PayOrderId { get; set; }

        private MallPayOrderPayOrderDetailResDto _model;

        public MallPayOrderPayOrderDetailResDto Model
        {
            get { return _model; }
            set => Set(() => Model, ref _model, value);
        }

        public ICommand BackCommand => new RelayCommand(() => { _commUtils.SetFrameContent(new IndexControl()); });

        /// <summary>
        /// MISSED, RECEIVED, CANCEL, FULL_REFUND and EXPIRE are refused with a warning. Any other
        /// status, COMPLETE included, opens the dialog.
        /// </summary>
        public ICommand RefundCommand => new RelayCommand(() =>
        {
            if (Model.MallPayOrder.OrderStatus == "MISSED"
                || Model.MallPayOrder.OrderStatus == "RECEIVED"
                || Model.MallPayOrder.OrderStatus == "CANCEL"
                || Model.MallPayOrder.OrderStatus== "FULL_REFUND"
                || Model.MallPayOrder.OrderStatus == "EXPIRE")
            {
                Application.Current.ShowWarning("当前订单不允许退款,请查看订单状态");
                return;
            }

            var billRefundWindow=new BillRefundWindow(Model)
            {
                Title = "退款",
                Owner = Window.GetWindow(GetView<DetailControl>()),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // ShowDialog blocks until the refund window closes. A false or null result leaves
            // Model unchanged.
            var dialogResult=billRefundWindow.ShowDialog();

           if (dialogResult==true)
           {
               QueryBillDetail();
           }
        });

        internal void QueryBillDetail()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var gatewayInput = new GatewayInputDto(ServicesEnum.MallOrder)
                    {
                        action = "v1/MallPayOrder/payOrderDetail",
                        privateData = new
                        {
                            id = PayOrderId
                        }
                    };

                    var gatewayRes = _httpUtils.JsonInvoke<MallPayOrderPayOrderDetailResDto>(gatewayInput);

                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }

                    // Model is bound to the view, so it is assigned on the UI thread. On a gateway
                    // failure or an exception it keeps its previous value.
                    App.Dispatcher.Invoke(() =>
                    {
                        Model = gatewayRes.data;
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("DetailControlViewModel.QueryBillDetail Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }
    }
}
