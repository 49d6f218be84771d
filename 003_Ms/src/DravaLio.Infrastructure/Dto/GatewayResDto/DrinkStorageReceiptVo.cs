using System.Collections.Generic;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 存酒单/取酒单小票
    /// </summary>
    public class DrinkStorageReceiptVo
    {
        /// <summary>
        /// SAVE:存酒 OUT:取酒
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Raw long value; no unit or conversion is applied in this class.
        /// </summary>
        public long Time { get; set; }

        public string CreateUserName { get; set; }

        public string Name { get; set; }

        public string TableNum { get; set; }

        public string Phone { get; set; }

        public string CardNum { get; set; }

        /// <summary>
        /// The drinks saved or taken out on this receipt.
        /// </summary>
        public List<DrinkItem> List { get; set; }
    }

    /// <summary>
    /// 存取的酒水
    /// </summary>
    public class DrinkItem
    {
        public string CommodityName { get; set; }

        public int Count { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Raw long like the receipt Time; each drink carries its own expiry.
        /// </summary>
        public long ExpireTime { get; set; }

        /// <summary>
        /// Card number per drink, separate from the receipt's own CardNum.
        /// </summary>
        public string CardNum { get; set; }
    }
}
