/*
 * This cloud printer type does not print here. ConsumeJob starts a background task that takes each
 * (jobId, cmd) pair from JobCollection. It raises a failed PrintResultNotifyEventData with a fixed
 * message saying this printer type is not supported, tagged with the device name.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using Abp.Events.Bus;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DravaLio.Infrastructure.Print.Device
{
    public class FeiEYunPrinter : Printer
    {
        public FeiEYunPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
        public override void ConsumeJob()
        {
            Task task = new Task(() =>
            {
                // The loop exits only if the flag is set before the next Take.
                while (RequestStopConsumeJob==false)
                {
                    var (jobId, cmd) = JobCollection.Take();
                    var eventArgs = new PrintResultNotifyEventData()
                    {
                        JobId = jobId,
                        Success=false,
                        ErrorMessage="不支持使用飞蛾云打印机.",
                        DeviceName = DeviceDto.DeviceName 
                    };
                    EventBus.Default.Trigger(eventArgs);
                }
            });
            task.Start();
        }
        public static string Url = "http://api.feieyun.cn/Api/Open/";
    }
}
