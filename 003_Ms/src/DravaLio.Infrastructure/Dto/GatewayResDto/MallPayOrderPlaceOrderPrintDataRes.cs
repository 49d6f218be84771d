/*
 * Pairs the device to print on with the place-order receipt content.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 落单小票打印数据(打印设备和小票)
    /// </summary>
    public class MallPayOrderPlaceOrderPrintDataRes
    {
        public DeviceDto Device { get; set; }

        public MallPayOrderPlaceOrderReceiptVo ReceiptVo { get; set; }
    }
}
