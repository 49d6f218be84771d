/*
 * Holds one table's state for the table view: identity and seating fields, its status, and two
 * views of its order. RemoteOrder is the order synced from the server, and LocalOrder is the order
 * built on this terminal. Only properties with backing fields raise change notifications; the
 * auto-properties don't, so bindings won't see later changes to them.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.OrderSheet
{
    /// <summary>
    /// 台枱模型
    /// </summary>
    public class BookTableModel : RalnetoViewModel
    {
        public BookTableModel()
        {
            // LocalOrder starts as an empty order, so a new table can be read without a null
            // check; RemoteOrder stays null until it is set.
            LocalOrder = new LocalOrder();
        }

        private MallPayOrderQueryMallPayOrderByTableResDto _remoteOrder;

        /// <summary>
        /// 远程同步过来的订单
        /// </summary>
        public MallPayOrderQueryMallPayOrderByTableResDto RemoteOrder
        {
            get => _remoteOrder;
            set => Set(nameof(RemoteOrder), ref _remoteOrder, value);
        }

        private LocalOrder _localOrder;

        /// <summary>
        /// 本地订单
        /// </summary>
        public LocalOrder LocalOrder
        {
            get => _localOrder;
            set => Set(nameof(LocalOrder), ref _localOrder, value);
        }


        public string Id { get; set; }

        public string TableNum { get; set; }

        public int SeatCount { get; set; }

        public string TableType { get; set; }

        private string _bookTableState;

        public string BookTableState
        {
            get => _bookTableState;
            set => Set(nameof(BookTableState), ref _bookTableState, value);
        }

        public string Remark { get; set; }

        /// <summary>
        /// FixedTimeDisplay is set on its own; nothing here formats it from FixedTime.
        /// </summary>
        public long? FixedTime { get; set; }

        private string _fixedTimeDisplay;

        public string FixedTimeDisplay
        {
            get => _fixedTimeDisplay;
            set => Set(nameof(FixedTimeDisplay), ref _fixedTimeDisplay, value);
        }

        public string ExtendName { get; set; }

        public string TableCategory { get; set; }

        private bool _inOperation;

        /// <summary>
        /// 操作中,确认开台/确认撤台/桌枱转枱.....
        /// </summary>
        public bool InOperation
        {
            get => _inOperation;
            set => Set(nameof(InOperation), ref _inOperation, value);
        }

        private decimal? _originalPrice;

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? OriginalPrice
        {
            // A null amount reads as 0, so bindings show 0 before any amount is set, though the
            // backing field can still hold null.
            get => _originalPrice ?? 0;

            set => Set(nameof(OriginalPrice), ref _originalPrice, value);
        }
    }
}
