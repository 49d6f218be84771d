/*
 * Pairs the device to print on with the drink-storage receipt content.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 存取酒小票打印数据(打印设备和小票)
    /// </summary>
    public class DrinkStoragePrintDataRes
    {
        public DeviceDto Device { get; set; }

        public DrinkStorageReceiptVo ReceiptVo { get; set; }
    }
}
