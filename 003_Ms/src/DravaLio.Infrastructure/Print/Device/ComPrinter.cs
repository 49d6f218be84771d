/*
 * Each queued print job is written to a serial port. ConsumeJob starts one background task that
 * gets PrinterHandWareArgs from DeviceDto.Properties once, then loops: it takes a (jobId, cmd)
 * pair from JobCollection, opens a fresh SerialPort, writes the bytes and raises a
 * PrintResultNotifyEventData with success or the exception message. The port is disposed after
 * every job, so it is not held open between jobs.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using Abp.Events.Bus;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace DravaLio.Infrastructure.Print.Device
{
    public class ComPrinter : Printer
    {
        public ComPrinter(DeviceDto deviceDto) : base(deviceDto)
        {

        }
        public override void ConsumeJob()
        {
            Task task = new Task(() =>
            {
                // This is read once per task, so later changes to DeviceDto.Properties are not
                // seen, and if it throws, the task ends before any job is taken.
                PrinterHandWareArgs args = DeviceDto.Properties.ToJson<PrinterHandWareArgs>();
                while (RequestStopConsumeJob==false)
                {
                    var (jobId, cmd) = JobCollection.Take(); 
                    
                    SerialPort serialPort = null;  
                    try
                    {
                        // Framing is fixed at 8 data bits, no parity and one stop bit; only the
                        // port name and baud rate come from the device settings.
                        serialPort = new SerialPort()
                        {
                            PortName = args.PortName,
                            StopBits = StopBits.One,
                            Parity = Parity.None,
                            DataBits = 8,
                            BaudRate = args.BaudRate,
                        };
                        serialPort.Open();
                        serialPort.Write(cmd, 0, cmd.Length);
                        // Success is reported once Write returns. Trigger sits inside the try, so
                        // an exception from it is caught below and reported as a failed result for
                        // the same job.
                        var eventArgs = new PrintResultNotifyEventData()
                        {
                            JobId = jobId,
                            Success=true,
                            ErrorMessage=null,
                            DeviceName = DeviceDto.DeviceName 
                        };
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
                        serialPort?.Dispose();
                    }
                    
                    
                }
            });
            task.Start();
        }
    }
}
