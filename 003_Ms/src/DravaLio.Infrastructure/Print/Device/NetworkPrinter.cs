/*
 * Each queued print job is sent to a TCP endpoint. ConsumeJob starts one background task that gets
 * PrinterHandWareArgs from DeviceDto.Properties once. For every (jobId, cmd) pair taken from
 * JobCollection, it opens a new IPv4 socket to Address and Port, sends the bytes, and raises a
 * PrintResultNotifyEventData with success or the exception message.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using Abp.Events.Bus;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DravaLio.Infrastructure.Print.Device
{
    public class NetworkPrinter : Printer
    {
        public NetworkPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
        public override void ConsumeJob()
        {
            Task task = new Task(() =>
            {
                PrinterHandWareArgs args = this.DeviceDto.Properties.ToJson<PrinterHandWareArgs>();
                while (RequestStopConsumeJob==false)
                {
                    var (jobId, cmd) = JobCollection.Take();

                    Socket socket = null;

                    try
                    {
                        // One connection per job, disposed in finally whether sending worked or
                        // not. A connect failure is reported for that job, and the loop moves on
                        // to the next one.
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        socket.Connect(args.Address, args.Port);
                        socket.Send(cmd);
                        var eventArgs = new PrintResultNotifyEventData()
                        {
                            JobId = jobId,
                            Success=true,
                            ErrorMessage=null,
                            DeviceName = DeviceDto.DeviceName 
                        };
                        // An exception thrown by Trigger lands in the catch and produces a second,
                        // failed event for the same job.
                        EventBus.Default.Trigger(eventArgs);

                    }
                    catch (Exception err)
                    {
                        var msg = err.Message;
                        Logger.Error(msg);
                        var eventArgs = new PrintResultNotifyEventData()
                        {
                            JobId = jobId,
                            Success=false,
                            ErrorMessage=msg,
                            DeviceName = DeviceDto.DeviceName 
                        };
                        EventBus.Default.Trigger(eventArgs);
                    }
                    finally
                    {
                        socket?.Dispose();
                    }
                    
                }
            });
            task.Start();
        }
    }
}
