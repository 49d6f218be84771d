/*
 * Table order statuses for filtering. ALL is 0 with an empty label, and RECEIVED, COMPLETE and
 * EXPIRE take 1 to 3.
 */
namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 台桌订单信息
    /// </summary>
    public enum OrderStatusEnum : uint
    {
        /// <summary>
        /// 全部状态
        /// </summary>
        [StatusEnumDisplayValue("")]
        ALL,

        [StatusEnumDisplayValue("已下单")]
        RECEIVED,

        [StatusEnumDisplayValue("完成")]
        COMPLETE,

        [StatusEnumDisplayValue("过期")]
        EXPIRE
    }
}
