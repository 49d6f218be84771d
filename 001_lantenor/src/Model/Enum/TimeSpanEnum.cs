/*
 * Time-range filter choices. All is 0 with an empty label, and ToDay through ThisMonth take 1 to 4
 * in declaration order.
 */
namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 时间范围
    /// </summary>
    public enum TimeSpanEnum : uint
    {
        [StatusEnumDisplayValue("")]
        All,

        [StatusEnumDisplayValue("今天")]
        ToDay,

        [StatusEnumDisplayValue("三天内")]
        WithinThreeDays,

        [StatusEnumDisplayValue("本周")]
        ThisWeek,

        [StatusEnumDisplayValue("本月")]
        ThisMonth
    }
}
