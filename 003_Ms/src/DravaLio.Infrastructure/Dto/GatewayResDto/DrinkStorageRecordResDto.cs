/*
 * Reply shape for deposit and withdrawal records: Rows holds the returned records and Total holds
 * a count reported by the server.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 存取酒记录(v1/drinkStorage/record)
    /// </summary>
    public class DrinkStorageRecordResDto
    {
        public List<DrinkStorageRecordItem> Rows { get; set; }

        public int Total { get; set; }
    }

    /// <summary>
    /// Status is the only property that notifies, so a view updates in place when a record's status
    /// is changed.
    /// </summary>
    public class DrinkStorageRecordItem : ObservableObject
    {
        public string Id { get; set; }

        /// <summary>
        /// SAVE/OUT
        /// </summary>
        public string Type { get; set; }

        private string _status;

        /// <summary>
        /// WAIT/CHECK/SUCCESS/FAIL
        /// </summary>
        public string Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string Name { get; set; }

        public string Phone { get; set; }

        /// <summary>
        /// Nullable, so a reply without this field leaves it null rather than 0.
        /// </summary>
        public int? Sex { get; set; }

        public string TableNum { get; set; }

        public List<StorageRecordDetailListItem> StorageRecordDetailList { get; set; }
    }

    public class StorageRecordDetailListItem
    {
        public string CommodityName { get; set; }

        public int Count { get; set; }

        public string Unit { get; set; }
    }
}
