/*
 * Pairs the device to print on with the bill receipt content.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 预结账单/消费明细单/外卖订单打印数据(打印设备和小票)
    /// </summary>
    public class MallPayOrderPrintDataRes
    {
        public DeviceDto Device { get; set; }

        public MallPayOrderReceiptVo ReceiptVo { get; set; }
    }
}
