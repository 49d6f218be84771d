/*
 * Keeps one printer instance per device id and hands it out, building the concrete printer class
 * for the device's point type when none is pooled. Create parses the device Properties, asks
 * GetFromPoolOrNull for a pooled instance whose Properties are unchanged, and otherwise constructs
 * a new instance, adds it to the static pool and starts its consumer with ConsumeJob before
 * returning it. A pooled entry whose Properties differ is dropped so the call replaces it.
 * PrinterHandWareArgs is the shape the Properties JSON is read into.
 */
using System;
using System.Collections.Concurrent;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using Abp.Dependency;

namespace DravaLio.Infrastructure.Print.Device
{
    public class PrinterFactory
    {
        #region 字段/属性

        /// <summary>
        /// Shared by all callers for the life of the process, keyed by DeviceDto.Id.
        /// </summary>
        static readonly ConcurrentDictionary<string, IPrinter> PrinterPool = new ConcurrentDictionary<string, IPrinter>();

        static ILogger Logger { get; } = IocManager.Instance.Resolve<ILoggerFactory>().Create(typeof(PrinterFactory));

        #endregion

        #region 方法

        public static IPrinter Create(DeviceDto deviceDto)
        {
            //检查已创建的打印机,如果有,则检查其属性是否发生变更,然后作出相应的动作
            // 在这里统一创建(检查,添加)打印机,便于调试
            var args = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            // GetPointTypeChinese throws for values outside 0 to 7, so an unknown PointType such
            // as 9 raises ArgumentOutOfRangeException here, before the switch default is reached.
            Logger.Info("正在创建打印设备实例,实例类型:" + GetPointTypeChinese(args.PointType) + " FileName:" + args.FileName + " PrinterName:" + deviceDto.DeviceName);
            IPrinter printer;
            // Every case follows the same order: reuse a pooled instance, otherwise construct,
            // pool, then start its consumer, so the returned printer is already draining its
            // queue.
            switch (args.PointType)
            {
                case 0:
                    // A non-null result means the pooled instance's Properties equal the incoming
                    // ones.
                    printer = GetFromPoolOrNull(deviceDto);
                    // The as cast yields null if the pooled object is not of the class this case
                    // expects.
                    if (printer != null)
                        return printer as UsbPrinter;
                    var usbPrinter = new UsbPrinter(deviceDto);
                    // GetFromPoolOrNull has just found this id absent or removed it.
                    PrinterPool.TryAdd(deviceDto.Id, usbPrinter);
                    // Started only after pooling, so the instance the pool hands out later is the
                    // one with a running consumer.
                    usbPrinter.ConsumeJob();
                    return usbPrinter;
                case 1:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as ComPrinter;
                    var comPrinter = new ComPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, comPrinter);
                    comPrinter.ConsumeJob();
                    return comPrinter;
                case 2:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as LptPrinter;
                    var lptPrinter = new LptPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, lptPrinter);
                    lptPrinter.ConsumeJob();
                    return lptPrinter;
                case 3:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as NetworkPrinter;
                    var networkPrinter = new NetworkPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, networkPrinter);
                    networkPrinter.ConsumeJob();
                    return networkPrinter;
                case 4:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as DriverPrinter;
                    var driverPrinter = new DriverPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, driverPrinter);
                    driverPrinter.ConsumeJob();
                    return driverPrinter;
                case 5:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as BlueToothPrinter;
                    var bluetoothPrinter = new BlueToothPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, bluetoothPrinter);
                    bluetoothPrinter.ConsumeJob();
                    return bluetoothPrinter;
                case 6:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as BuiltInPrinter;
                    var builtInPrinter = new BuiltInPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, builtInPrinter);
                    builtInPrinter.ConsumeJob();
                    return builtInPrinter;
                case 7:
                    printer = GetFromPoolOrNull(deviceDto);
                    if (printer != null)
                        return printer as FeiEYunPrinter;
                    var feiEYunPrinter = new FeiEYunPrinter(deviceDto);
                    PrinterPool.TryAdd(deviceDto.Id, feiEYunPrinter);
                    feiEYunPrinter.ConsumeJob();
                    return feiEYunPrinter;
                default:
                    // Unreachable for unknown types, which already threw while logging.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 尝试从池中获取创建的打印机实例,如果没有,则返回空,调用者应创建一个实例
        /// 如果有,则检查实例的参数是否有变化,如有变化则删除此实例,并返回空,否则返回实例
        /// </summary>
        /// <param name="deviceDto"></param>
        /// <returns></returns>
        private static IPrinter GetFromPoolOrNull(DeviceDto deviceDto)
        {
            var isContainsKey = PrinterPool.ContainsKey(deviceDto.Id);
            if (!isContainsKey)
                return null;
            var printer = PrinterPool[deviceDto.Id];
            // The whole Properties value is compared, not the parsed arguments, so any change in
            // it counts as a change.
            var isEquals = printer.DeviceDto.Properties.Equals(deviceDto.Properties);
            if (isEquals)
                return printer;
            Logger.Info("设备" + deviceDto.Id +"-"+deviceDto.DeviceName+ "在打印池中已存在,但属性发生了变化.需重新创建.");
            // Removing the entry lets the caller add a replacement under the same id; the removed
            // instance is not otherwise touched here.
            PrinterPool.TryRemove(deviceDto.Id, out var removedPrinter);
            return null;
        }

        /// <summary>
        /// Gives the code and a label for log lines, over the same 0 to 7 range Create accepts, and
        /// throws otherwise.
        /// </summary>
        public static string GetPointTypeChinese(int pointType)
        {
            switch (pointType)
            {
                case 0:
                    return "0,USB";
                case 1:
                    return "1,串口";
                case 2:
                    return "2,并口";
                case 3:
                    return "3,网络";
                case 4:
                    return "4,驱动";
                case 5:
                    return "5,蓝牙";
                case 6:
                    return "6,收银机内置";
                case 7:
                    return "7,飞鹅云打印机";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
    }

    #region class

    /// <summary>
    /// Read from DeviceDto.Properties via ToJson; PointType picks the class in Create and the write
    /// path in Printer.ConsumeJob, and FileName is the device path Printer opens for types 0 and 2.
    /// </summary>
    public class PrinterHandWareArgs
    {
        public int PointType { get; set; }
        public string FileName { get; set; }
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public string OpenCashBoxCommand { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string FeiEYunSn { get; set; }
        public int PaperWidth { get; set; }

        public int PaperLine { get; set; }
    }

    #endregion
}
