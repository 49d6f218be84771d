/*
 * Reply shape for a stored-drink lookup: a list of owners, each with a name, a phone and the
 * commodities they have stored.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 按酒卡号/手机号查询存酒(v1/drinkStorage/queryByNumber)
    /// </summary>
    public class DrinkStorageQueryByNumberResDto
    {
        public List<QueryByNumberItem> List { get; set; }
    }

    public class QueryByNumberItem
    {
        public string Name { get; set; }

        public string Phone { get; set; }

        public List<CommodityListItem> CommodityList { get; set; }
    }

    /// <summary>
    /// Only AuditStatus raises PropertyChanged; the other properties are plain, so a bound view
    /// refreshes only when the audit status changes.
    /// </summary>
    public class CommodityListItem : ObservableObject
    {
        public string Id { get; set; }

        public string CommodityName { get; set; }

        public int Count { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// 是否未开封
        /// </summary>
        public bool IsComplete { get; set; }

        /// <summary>
        /// 是否过期
        /// </summary>
        public bool IfExpire { get; set; }

        private int _auditStatus;

        /// <summary>
        /// 过期审核状态,100:已审核
        /// </summary>
        public int AuditStatus
        {
            get => _auditStatus;
            // Set raises PropertyChanged only when the new value differs from the stored one.
            set => Set(ref _auditStatus, value);
        }
    }
}
