/*
 * Declares an empty response type and a takeaway order row whose OrderStatus goes through
 * ObservableObject's Set, so a bound view updates whenever the status actually changes.
 */
using GalaSoft.MvvmLight;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 外卖订单状态变更(v1/MallPayOrder/orderStatusChange)
    /// </summary>
    public class OrderListResDto
    {
    }

    /// <summary>
    /// 外卖订单
    /// </summary>
    public class TakeawayOrderItem : ObservableObject
    {
        public string MallPayOrderId { get; set; }

        private string _orderStatus;

        public string OrderStatus
        {
            get => _orderStatus;
            set => Set(ref _orderStatus, value);
        }
    }
}
