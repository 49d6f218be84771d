/*
 * Storage review statuses with display labels. ALL is 0 with an empty label, and WAIT through FAIL
 * take 1 to 4 in order.
 */
namespace DravaLio.WinPos.Model.Enum
{
    public enum DrinkStorageStatusEnum : uint
    {
        [StatusEnumDisplayValue("")]
        ALL,
        [StatusEnumDisplayValue("待审核")]
        WAIT,
        [StatusEnumDisplayValue("确认通过")]
        CHECK,
        [StatusEnumDisplayValue("入库成功")]
        SUCCESS,
        [StatusEnumDisplayValue("入库失败")]
        FAIL
    }
}
