namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// Numbers are explicit and have gaps: 1 to 5 are customer reasons, 34 to 37 merchant reasons
    /// and 10000 other. An integer cast here may fall outside them. UnKnown is 0, so an unset value
    /// reads as unknown.
    /// </summary>
    public enum CancelReasonEnum : uint
    {
        /// <summary>
        /// 未知原因
        /// </summary>
        [StatusEnumDisplayValue("未知原因")]
        UnKnown = 0,

        /// <summary>
        /// 客户原因
        /// </summary>
        [StatusEnumDisplayValue("客户自取，提前离开")]
        Reason1 = 1,

        /// <summary>
        /// 客户原因
        /// </summary>
        [StatusEnumDisplayValue("客户餐不吃，提前离开")]
        Reason2 = 2,

        /// <summary>
        /// 客户原因
        /// </summary>
        [StatusEnumDisplayValue("嫌店内环境太糟，菜不好吃")]
        Reason3 = 3,

        /// <summary>
        /// 客户原因
        /// </summary>
        [StatusEnumDisplayValue("点错菜")]
        Reason4 = 4,

        /// <summary>
        /// 客户原因
        /// </summary>
        [StatusEnumDisplayValue("外卖抢单，直接取走")]
        Reason5 = 5,

        /// <summary>
        /// 商家设置
        /// </summary>
        [StatusEnumDisplayValue("商家操作有误")]
        Reason34 = 34,

        /// <summary>
        /// 商家设置
        /// </summary>
        [StatusEnumDisplayValue("商家未及时接单")]
        Reason35 = 35,

        /// <summary>
        /// 商家设置
        /// </summary>
        [StatusEnumDisplayValue("出锅至提醒骑手到店等待时间太长")]
        Reason36 = 36,

        /// <summary>
        /// 商家设置
        /// </summary>
        [StatusEnumDisplayValue("商家设置光打烊或经营不正常")]
        Reason37 = 37,

        /// <summary>
        /// 其他原因
        /// </summary>
        [StatusEnumDisplayValue("其他原因")]
        Reason10000 = 10000
    }
}
