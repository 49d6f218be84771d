/*
 * Pairs the device to print on with the reprint receipt content.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 补打制作单打印数据(打印设备和小票)
    /// </summary>
    public class MallPayOrderPrintAginPrintDataRes
    {
        public DeviceDto Device { get; set; }

        public PrintAginReceiptVo ReceiptVo { get; set; }
    }
}
