/*
 * Binds point type 0 to the base Printer, inheriting its job queue and device-file write loop
 * unchanged.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.PInvoke;
using Microsoft.Win32.SafeHandles;

namespace DravaLio.Infrastructure.Print.Device
{
    public class UsbPrinter : Printer
    {
        public UsbPrinter(DeviceDto deviceDto) : base(deviceDto)
        {
        }
    }
}
