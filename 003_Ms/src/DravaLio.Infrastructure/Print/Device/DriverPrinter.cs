/*
 * Driver-based printers do not print. ConsumeJob's task takes each (jobId, cmd) pair from
 * JobCollection and raises a failed PrintResultNotifyEventData. Its message says driver printing
 * is not supported and that a hardware port method should be chosen instead.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using Abp.Events.Bus;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DravaLio.Infrastructure.Print.Device
{
    public class DriverPrinter : Printer
    {
        public DriverPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
        public override void ConsumeJob()
        {
            Task task = new Task(() =>
            {
                // The flag is checked once per iteration, before Take.
                while (RequestStopConsumeJob==false)
                {
                    var (jobId, cmd) = JobCollection.Take();
                    var eventArgs = new PrintResultNotifyEventData()
                    {
                        JobId = jobId,
                        Success=false,
                        ErrorMessage="不支持使用驱动打印,可直接选择硬件端口方式打印.",
                        DeviceName = DeviceDto.DeviceName 
                    };
                    EventBus.Default.Trigger(eventArgs);
                }
            });
            task.Start();
        }
    }
}
