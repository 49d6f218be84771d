/*
 * Builds the printer command bytes for a drink storage ticket from the storage receipt, store
 * name, serial number and device.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 存酒单
    /// </summary>
    public interface IDrinkStorageSaveTicket
    {
        byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto);
    }
}
