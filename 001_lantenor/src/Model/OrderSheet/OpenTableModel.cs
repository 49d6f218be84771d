/*
 * Collects the details entered when a table is opened, from guest count and customer contact to
 * channel, address and remark.
 */
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.OrderSheet
{
    /// <summary>
    /// 开台描述模型
    /// </summary>
    public class OpenTableModel : RalnetoViewModel
    {
        /// <summary>
        /// Count is nullable, so an untouched field stays null rather than reading as 0.
        /// </summary>
        private int? _count;

        /// <summary>
        /// 总数
        /// </summary>
        public int? Count
        {
            get => _count;

            set => Set(nameof(Count), ref _count, value);
        }

        private string _customerName;

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName
        {
            get => _customerName;

            set => Set(nameof(CustomerName), ref _customerName, value);
        }

        private string _customerTel;

        /// <summary>
        /// 客户联系方式
        /// </summary>
        public string CustomerTel
        {
            get => _customerTel;

            set => Set(nameof(CustomerTel), ref _customerTel, value);
        }

        /// <summary>
        /// 预定渠道
        /// </summary>
        public string BookChannel { get; set; }

        /// <summary>
        /// 点餐类型
        /// </summary>
        public string OrderingType { get; set; }

        /// <summary>
        /// BookChannel and OrderingType above are plain properties and raise no change
        /// notification, unlike the fields set through Set.
        /// </summary>
        private string _address;

        /// <summary>
        /// 地址
        /// </summary>
        public string Address
        {
            get => _address;

            set => Set(nameof(Address), ref _address, value);
        }

        private string _remark;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark
        {
            get => _remark;

            set => Set(nameof(Remark), ref _remark, value);
        }

        /// <summary>
        /// 开台枱Id
        /// </summary>
        public string OpenTableId { get; set; }
    }
}
