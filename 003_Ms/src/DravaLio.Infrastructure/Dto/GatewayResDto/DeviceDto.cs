using DravaLio.Infrastructure.Print.Device;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 设备(打印机,钱箱)
    /// </summary>
    public class DeviceDto
    {
        public string Id { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// 硬件参数json(PrinterHandWareArgs)
        /// </summary>
        public string Properties { get; set; }

        /// <summary>
        /// 是否分单打印(每个菜品一张)
        /// </summary>
        public bool? IsAlonePrint { get; set; }

        /// <summary>
        /// 0:下单小票 1:点菜单
        /// </summary>
        public int PrintType { get; set; }

        /// <summary>
        /// 10:打印机 11:钱箱
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// 挂载到的设备Id
        /// </summary>
        public string Mount { get; set; }

        public PrinterHandWareArgs PrinterHandWareArgs { get; set; }
    }
}
