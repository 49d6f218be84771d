/*
 * Replaces an ObservableCollection's contents in place, so the same bound instance is kept.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DravaLio.WinPos.Func.Extensions
{
    /// <summary>
    /// 集合扩展
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// 清空后加入全部新项
        /// </summary>
        public static void ClearAddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Because the collection is cleared first, items must not be a lazy query over this
            // same collection, or nothing is added.
            collection.Clear();
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
