/*
 * Models a set meal for ordering together with its editing state: a set has groups, each group
 * lists meals, and each meal may list replacement dishes. The plain properties are filled from the
 * gateway's JSON; SelectedGroup and the Owner back-references are marked JsonIgnore, so they are
 * null after deserialization until client code links them. IsChecked, CurrentNum, TotalPrice and
 * SelectedGroup go through ObservableObject.Set, which notifies bound views only when the new
 * value differs from the old one.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal
{
    /// <summary>
    /// 套餐
    /// </summary>
    public class SetMealList : ObservableObject
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Nullable, so a set with no price in the response stays null.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// 套餐分组
        /// </summary>
        public List<GourpsItem> Gourps { get; set; }

        /// <summary>
        /// Private backing field, so it is never serialized, and SelectedGroup starts null until a
        /// group is chosen.
        /// </summary>
        private GourpsItem _selectedGroup;

        /// <summary>
        /// 当前编辑的分组
        /// </summary>
        [JsonIgnore]
        public GourpsItem SelectedGroup
        {
            get => _selectedGroup;
            set => Set(ref _selectedGroup, value);
        }
    }

    public class GourpsItem : ObservableObject
    {
        public string Name { get; set; }

        /// <summary>
        /// 必点数量
        /// </summary>
        public int RequiredNum { get; set; }

        /// <summary>
        /// A plain list: replacing it or adding to it raises no notification, unlike the properties
        /// that go through Set.
        /// </summary>
        public List<MealsItem> Meals { get; set; }

        /// <summary>
        /// Nothing in this class computes the total from the meals; it only stores what is set and
        /// notifies on change.
        /// </summary>
        private decimal _totalPrice;

        /// <summary>
        /// 分组合计
        /// </summary>
        public decimal TotalPrice
        {
            get => _totalPrice;
            set => Set(ref _totalPrice, value);
        }
    }

    public class MealsItem : ObservableObject
    {
        /// <summary>
        /// 套餐菜品Id
        /// </summary>
        public string Id { get; set; }

        public string MallCommodityId { get; set; }

        public string CommodityName { get; set; }

        /// <summary>
        /// 套餐内定义的数量
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// 每次加点的数量
        /// </summary>
        public int SellNum { get; set; }

        /// <summary>
        /// 加点的单价
        /// </summary>
        public decimal AddedPrice { get; set; }

        /// <summary>
        /// 默认选中
        /// </summary>
        public bool HasDefault { get; set; }

        public List<ReplaceMealsItem> ReplaceMeals { get; set; }

        /// <summary>
        /// Not read from JSON; null until code links each meal to the group that holds it.
        /// </summary>
        [JsonIgnore]
        public GourpsItem OwnerGourpsItem { get; set; }

        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }

        /// <summary>
        /// The quantity currently picked, kept apart from Num, which comes from the set definition.
        /// </summary>
        private int _currentNum;

        public int CurrentNum
        {
            get => _currentNum;
            set => Set(ref _currentNum, value);
        }
    }

    public class ReplaceMealsItem : ObservableObject
    {
        public string Id { get; set; }

        public string MallCommodityId { get; set; }

        public string CommodityName { get; set; }

        public int Num { get; set; }

        /// <summary>
        /// 替换的加价
        /// </summary>
        public decimal AddedPrice { get; set; }

        public bool HasDefault { get; set; }

        /// <summary>
        /// Likewise null after deserialization until a replacement dish is linked to its meal.
        /// </summary>
        [JsonIgnore]
        public MealsItem OwnerMealsItem { get; set; }

        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }

        private int _currentNum;

        public int CurrentNum
        {
            get => _currentNum;
            set => Set(ref _currentNum, value);
        }
    }
}
