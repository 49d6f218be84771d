/*
 * Parallel-port printer that adds only a constructor; all job handling comes from Printer.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.Infrastructure.Print.Device
{
    public class LptPrinter : Printer
    {
        public LptPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
    }
}
