/*
 * Builds drink storage ticket bytes for the FeiE cloud printer, taking the same inputs as the
 * ordinary storage ticket.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 存酒单(飞鹅云打印机)
    /// </summary>
    public interface IDrinkStorageSaveFeiECloudTicket
    {
        byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
