/*
 * Builds order-placing ticket bytes; unlike the other tickets it also takes a printType integer
 * supplied by the caller.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Ticket
{
    /// <summary>
    /// 落单/点菜单
    /// </summary>
    public interface IPlaceTicket
    {
        byte[] GenerateCmd(MallPayOrderPlaceOrderReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto, int printType);
    }
}
