namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 设备激活(v1/device/sendBindCashiercyc):后台激活之前Info为空
    /// </summary>
    public class SendBindCashiercycRedDto
    {
        /// <summary>
        /// 激活后的设备
        /// </summary>
        public DeviceDto Info { get; set; }
    }
}
