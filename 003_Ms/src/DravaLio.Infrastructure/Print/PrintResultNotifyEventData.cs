/*
 * Event bus payload reporting the outcome of one print job by JobId, with a success flag, error
 * text and device name.
 */
using Abp.Events.Bus;

namespace DravaLio.Infrastructure.Print
{
    /// <summary>
    /// 打印结果通知
    /// </summary>
    public class PrintResultNotifyEventData : EventData
    {
        public string JobId { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string DeviceName { get; set; }
    }
}
