/*
 * Queues raw print commands per device and sends them from a background task, reporting each job's
 * outcome on the event bus. Callers enqueue (job id, bytes) pairs with TryAddJob, and ConsumeJob
 * starts a task that parses the device Properties once, then takes jobs in order and, for point
 * types 0 and 2, writes them to the device path named by FileName. Every handled job, whether
 * written, unreachable or failed with an exception, triggers a PrintResultNotifyEventData carrying
 * the job id and device name.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.PInvoke;
using Abp.Dependency;
using Abp.Events.Bus;

namespace DravaLio.Infrastructure.Print.Device
{
    public class Printer : IPrinter
    {
        #region 字段/属性

        public ILogger Logger { get; set; }
        public DeviceDto DeviceDto { get; set; }

        /// <summary>
        /// Unbounded first-in-first-out queue shared between TryAddJob callers and the consumer
        /// task; each item pairs the job id with the bytes to send.
        /// </summary>
        public BlockingCollection<Tuple<string, byte[]>>
            JobCollection = new BlockingCollection<Tuple<string, byte[]>>();

        /// <summary>
        /// Checked by the consumer loop before each Take and volatile so a write from another
        /// thread is seen; because Take blocks, the loop ends only after one more job has been
        /// taken and handled.
        /// </summary>
        protected volatile bool RequestStopConsumeJob = false;

        #endregion

        #region 构造函数

        public Printer(DeviceDto deviceDto)
        {
            DeviceDto = deviceDto;
            // Needs an ILoggerFactory registered in the ABP container before any printer is
            // constructed.
            Logger = IocManager.Instance.Resolve<ILoggerFactory>().Create(typeof(Printer));
        }

        #endregion

        #region 方法

        public bool TryAddJob(string jobId, byte[] cmd)
        {
            // With no capacity bound, this returns false only once the collection no longer
            // accepts additions.
            return JobCollection.TryAdd(new Tuple<string, byte[]>(jobId, cmd));
        }

        public virtual void ConsumeJob()
        {
            // Each call starts one more consumer on the thread pool; PrinterFactory calls it once
            // per new instance.
            var task = new Task(() =>
            {
                // Parsed once per task, so later Properties changes never reach this loop;
                // PrinterFactory builds a new printer instead when they differ.
                var args = DeviceDto.Properties.ToJson<PrinterHandWareArgs>();
                while (!RequestStopConsumeJob)
                {
                    // Blocks until a job is queued.
                    var (jobId, cmd) = JobCollection.Take();

                    try
                    {
                        // Types 1, 3 and 4 throw below and the catch turns that into a failed
                        // result for that job while the loop continues; a job on a plain Printer
                        // with PointType 3 is reported with the NetworkPrinter message.
                        switch (args.PointType)
                        {
                            case 0:
                            case 2:

                                // An invalid handle means the device at FileName could not be
                                // opened, and is reported as a failure without throwing.
                                var safeHandleValue = NativeMethods.CreateFile(args.FileName, 3221225472u, 3u,
                                    IntPtr.Zero, 3u, 0u,
                                    IntPtr.Zero);
                                if (!safeHandleValue.IsInvalid)
                                {
                                    // Disposing the stream closes the handle, so every job reopens
                                    // the device.
                                    using (var fileStream = new System.IO.FileStream(safeHandleValue,
                                        System.IO.FileAccess.ReadWrite))
                                    {
                                        fileStream.Write(cmd, 0, cmd.Length);
                                    }

                                    var printResultNotifyEventData = new PrintResultNotifyEventData
                                    {
                                        JobId = jobId,
                                        Success = true,
                                        ErrorMessage = null,
                                        DeviceName = DeviceDto.DeviceName
                                    };
                                    EventBus.Default.Trigger(printResultNotifyEventData);
                                }
                                else
                                {
                                    Logger.Warn("无法连接打印机,请检查电源,硬件线路");
                                    var printResultNotifyEventData = new PrintResultNotifyEventData
                                    {
                                        JobId = jobId,
                                        Success = false,
                                        ErrorMessage = "无法连接打印机,请检查电源,硬件线路",
                                        DeviceName = DeviceDto.DeviceName
                                    };
                                    EventBus.Default.Trigger(printResultNotifyEventData);
                                }

                                break;
                            case 1:
                                throw new NotImplementedException("请在ComPrinter中实现ConsumeJob.");
                            case 4:
                                throw new NotImplementedException("请在DriverPrinter中实现ConsumeJob.");
                            case 3:
                                throw new NotImplementedException("请在NetworkPrinter中实现ConsumeJob.");
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    catch (Exception ex)
                    {
                        // This message becomes the job's ErrorMessage for event subscribers.
                        var errorMessage = ex.Message;
                        Logger.Error("无法连接到打印机,请检查,详细信息为:", ex);
                        var printResultNotifyEventData = new PrintResultNotifyEventData
                        {
                            JobId = jobId,
                            Success = false,
                            ErrorMessage = errorMessage,
                            DeviceName = DeviceDto.DeviceName
                        };
                        EventBus.Default.Trigger(printResultNotifyEventData);
                    }
                }
            });
            task.Start();
        }

        #endregion
    }
}
