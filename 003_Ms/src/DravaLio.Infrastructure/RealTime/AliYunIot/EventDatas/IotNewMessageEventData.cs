/*
 * Event payload carrying one parsed IoT notice to the event bus handlers.
 */
using Abp.Events.Bus;
using DravaLio.Infrastructure.RealTime.AliYunIot.IotModels.MessageAlyModels;

namespace DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas
{
    /// <summary>
    ///     收到IOT推送消息
    /// </summary>
    public class IotNewMessageEventData : EventData
    {
        public IotNoticeModel IotNoticeModel { get; set; }
    }
}
