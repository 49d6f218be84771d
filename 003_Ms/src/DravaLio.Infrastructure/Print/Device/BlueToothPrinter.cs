/*
 * Bluetooth printers never send anything to a device. ConsumeJob starts one background task that
 * keeps taking (jobId, cmd) pairs from JobCollection. It answers each job with a failed
 * PrintResultNotifyEventData, tagged with the device name, whose message says Bluetooth printers
 * are not supported.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using Abp.Events.Bus;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DravaLio.Infrastructure.Print.Device
{
    public class BlueToothPrinter : Printer
    {
        public BlueToothPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
        public override void ConsumeJob()
        {
            Task task = new Task(() =>
            {
                // RequestStopConsumeJob is read only before each Take, so a job that Take has
                // already returned is still answered before the loop exits.
                while (RequestStopConsumeJob==false)
                {
                    var (jobId, cmd) = JobCollection.Take();
                    var eventArgs = new PrintResultNotifyEventData()
                    {
                        JobId = jobId,
                        Success=false,
                        ErrorMessage="不支持蓝牙打印机",
                        DeviceName = DeviceDto.DeviceName 
                    };
                    EventBus.Default.Trigger(eventArgs);
                }
            });
            task.Start();
        }
    }
}
