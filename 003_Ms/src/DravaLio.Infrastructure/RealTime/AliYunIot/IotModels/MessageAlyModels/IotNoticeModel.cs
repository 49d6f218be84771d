namespace DravaLio.Infrastructure.RealTime.AliYunIot.IotModels.MessageAlyModels
{
    /// <summary>
    ///     IOT推送消息：1 小程序点单(Content为点单ID) 2 刷新 3 存酒 4 取酒 10 存取酒催单
    /// </summary>
    public class IotNoticeModel
    {
        public int Type { get; set; }

        public string Content { get; set; }
    }
}
