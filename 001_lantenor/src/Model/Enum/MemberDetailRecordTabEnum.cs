namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 会员详情中的记录tab
    /// </summary>
    public enum MemberDetailRecordTabEnum : uint
    {
        /// <summary>
        /// 充值
        /// </summary>
        [StatusEnumDisplayValue("充值")]
        Recharge,

        /// <summary>
        /// 消费
        /// </summary>
        [StatusEnumDisplayValue("消费")]
        Consumption
    }
}
