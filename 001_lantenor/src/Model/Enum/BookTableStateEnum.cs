/*
 * Filter values for booked-table state. ALL, USE and FREE all carry empty display strings.
 */
namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 预定台桌状态
    /// </summary>
    public enum BookTableStateEnum : uint
    {
        [StatusEnumDisplayValue("")]
        ALL,
        [StatusEnumDisplayValue("")]
        USE,
        [StatusEnumDisplayValue("")]
        FREE
    }
}
