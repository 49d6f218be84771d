/*
 * Payment channels with display labels, stored as ushort. The values run 1 to 6 explicitly, and
 * Unknow is 9999, which fits the ushort range of 0 to 65535.
 */
namespace DravaLio.WinPos.Model.Enum
{
    public enum PayTypeEnum : ushort
    {
        [StatusEnumDisplayValue("支付宝支付")]
        Alipay = 1,

        [StatusEnumDisplayValue("微信支付")]
        Wxpay = 2,

        [StatusEnumDisplayValue("腾讯")]
        Tenpay = 3,

        [StatusEnumDisplayValue("翼支付")]
        Cupwalletpay = 4,

        [StatusEnumDisplayValue("易支付")]
        Yipay = 5,

        [StatusEnumDisplayValue("拉卡拉")]
        Lamicpay = 6,

        [StatusEnumDisplayValue("未知支付")]
        Unknow = 9999
    }
}
