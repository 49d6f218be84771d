/*
 * Builds the printer command bytes for a drink withdrawal ticket from the storage receipt, store
 * name, serial number and device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 取酒单
    /// </summary>
    public interface IDrinkStorageOutTicket
    {
        byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
