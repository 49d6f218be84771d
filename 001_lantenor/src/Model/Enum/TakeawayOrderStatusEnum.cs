namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 外卖订单状态
    /// </summary>
    public enum TakeawayOrderStatusEnum : uint
    {
        /// <summary>
        /// 全部状态
        /// </summary>
        [StatusEnumDisplayValue("")]
        All,

        /// <summary>
        /// 待支付
        /// </summary>
        [StatusEnumDisplayValue("待支付")]
        WaitPay,

        /// <summary>
        /// 已超时(支付超时)
        /// </summary>
        [StatusEnumDisplayValue("已超时")]
        Missed,

        /// <summary>
        /// 已接单
        /// </summary>
        [StatusEnumDisplayValue("已接单")]
        Received,

        /// <summary>
        /// 制作中
        /// </summary>
        [StatusEnumDisplayValue("制作中")]
        Making,

        /// <summary>
        /// 打包中
        /// </summary>
        [StatusEnumDisplayValue("打包中")]
        Packing,

        /// <summary>
        /// 已发货到客户位置
        /// </summary>
        [StatusEnumDisplayValue("已发货到客户位置")]
        Departed,

        /// <summary>
        /// 已完成
        /// </summary>
        [StatusEnumDisplayValue("已完成")]
        Complete,

        /// <summary>
        /// 已取消或已关闭
        /// </summary>
        [StatusEnumDisplayValue("已取消")]
        Cancel,

        /// <summary>
        /// 已支付超过24小时订单自动关闭，已支付倒计时未完成超时
        /// </summary>
        [StatusEnumDisplayValue("已过期")]
        Expire
    }
}
