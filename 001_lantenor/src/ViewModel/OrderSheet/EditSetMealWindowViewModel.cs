/*
 * Runs a dialog for customising one set meal without touching the caller's object.
 * AfterViewLoadedInit deep-copies the set meal through JSON, sets each dish's checked state and
 * quantity to its defaults, and subscribes to change events. The Add and Reduce commands then
 * change quantities, and every relevant change recomputes the price of the selected group.
 * ExecuteSure checks that the selected group has enough dishes picked, detaches every handler, and
 * hands the edited copy to the view before closing with a true result. Closing any other way
 * leaves the original set meal unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using Newtonsoft.Json;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    public class EditSetMealWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// Working copy built in AfterViewLoadedInit; the view only receives it when ExecuteSure
        /// succeeds.
        /// </summary>
        private SetMealList _deepClonedSetMeal;

        public SetMealList DeepClonedSetMeal
        {
            get => _deepClonedSetMeal;
            set => Set(nameof(DeepClonedSetMeal), ref _deepClonedSetMeal, value);
        }

        /// <summary>
        /// Adds to an unchecked dish are refused. For a checked dish the first step above the base
        /// amount jumps by SellNum, and later steps add one.
        /// </summary>
        public ICommand AddCommand => new RelayCommand<MealsItem>(mealsItem =>
        {
            if (mealsItem.IsChecked == false)
            {
                Application.Current.ShowWarning("请先选择商品");
                return;
            }

            // Example with Num 1 and SellNum 2: CurrentNum 1 < 3 becomes 3; then 3 < 3 is false,
            // so it becomes 4.
            if (mealsItem.CurrentNum < mealsItem.Num + mealsItem.SellNum)
                mealsItem.CurrentNum += mealsItem.SellNum;
            else
                mealsItem.CurrentNum++;
        });

        /// <summary>
        /// Mirrors AddCommand, so the quantity never drops below Num and a SellNum batch is removed
        /// as a whole.
        /// </summary>
        public ICommand ReduceCommand => new RelayCommand<MealsItem>(mealsItem =>
        {
            if (mealsItem.IsChecked == false)
            {
                Application.Current.ShowWarning("请先选择商品");
                return;
            }

            if (mealsItem.CurrentNum <= mealsItem.Num)
            {
                Application.Current.ShowWarning($"不得少于套餐内定义的数量{mealsItem.Num}");
                return;
            }

            // Example with Num 1 and SellNum 2: 4 drops to 3, then 3 equals 1 + 2, so it drops
            // straight back to 1.
            if (mealsItem.CurrentNum == mealsItem.Num + mealsItem.SellNum)
                mealsItem.CurrentNum -= mealsItem.SellNum;
            else
                mealsItem.CurrentNum--;
        });

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });

        /// <summary>
        /// Only the currently selected group is checked against its RequiredNum. Checked dishes and
        /// checked replacement dishes both count toward it.
        /// </summary>
        internal void ExecuteSure()
        {
            var selectedGroup = DeepClonedSetMeal.SelectedGroup;
            var requiredNum = selectedGroup.RequiredNum;
            var mealsCheckedCount = selectedGroup.Meals.Count(m => m.IsChecked == true);
            var replaceMealsCheckedCount = selectedGroup.Meals.SelectMany(m => m.ReplaceMeals).Count(m => m.IsChecked == true);
            // Example: RequiredNum 2 with one checked dish and one checked replacement gives 2, so
            // the check passes.
            var checkedNum = mealsCheckedCount + replaceMealsCheckedCount;
            if (checkedNum < requiredNum)
            {
                Application.Current.ShowWarning($"分组{selectedGroup.Name}下必点{selectedGroup.RequiredNum}个菜品,当前已点{checkedNum}");
                DeepClonedSetMeal.SelectedGroup = selectedGroup;
                return;
            }

            // Handlers are removed before handing over the copy, so later edits to it no longer
            // run this view model's price calculation.
            DeepClonedSetMeal.PropertyChanged -= DeepClonedSetMeal_PropertyChanged;
            foreach (var mealsItem in DeepClonedSetMeal.Gourps.SelectMany(group => group.Meals))
            {
                mealsItem.PropertyChanged -= Meal_PropertyChanged;
                foreach (var replaceMealsItem in mealsItem.ReplaceMeals)
                {
                    replaceMealsItem.PropertyChanged -= ReplaceMeal_PropertyChanged;
                }
            }

            // The view exposes the edited copy to whoever opened the dialog; the dialog result
            // true tells the caller to read it.
            GetView<EditSetMealWindow>().DeepClonedSetMeal = DeepClonedSetMeal;
            SetDialogResult(true);
        }

        internal void AfterViewLoadedInit(SetMealList originalSetMeal)
        {
            // A serialize/deserialize round trip produces an independent copy, so edits here don't
            // reach originalSetMeal.
            var toJson = JsonConvert.SerializeObject(originalSetMeal);
            DeepClonedSetMeal = JsonConvert.DeserializeObject<SetMealList>(toJson);
            DeepClonedSetMeal.PropertyChanged += DeepClonedSetMeal_PropertyChanged;
            foreach (var gourpsItem in DeepClonedSetMeal.Gourps)
                foreach (var mealsItem in gourpsItem.Meals)
                {
                    // Links each dish to its group, and each replacement to its dish, on the copy.
                    mealsItem.OwnerGourpsItem = gourpsItem;
                    mealsItem.IsChecked = mealsItem.HasDefault;
                    mealsItem.CurrentNum = mealsItem.Num;
                    // Handlers are attached only after IsChecked and CurrentNum get their
                    // defaults, so those first assignments don't run the price calculation.
                    mealsItem.PropertyChanged += Meal_PropertyChanged;
                    foreach (var replaceMealsItem in mealsItem.ReplaceMeals)
                    {
                        replaceMealsItem.OwnerMealsItem = mealsItem;
                        replaceMealsItem.CurrentNum = replaceMealsItem.Num;
                        replaceMealsItem.IsChecked = replaceMealsItem.HasDefault;
                        replaceMealsItem.PropertyChanged += ReplaceMeal_PropertyChanged;
                    }
                }

            // Selects the first group, or null when there are none. CalculationGroupTotalPrice and
            // ExecuteSure both read SelectedGroup.
            DeepClonedSetMeal.SelectedGroup = DeepClonedSetMeal.Gourps.FirstOrDefault();
        }

        private void ReplaceMeal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsChecked":
                    CalculationGroupTotalPrice();
                    break;
            }
        }

        private void Meal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsChecked":
                case "CurrentNum":
                    CalculationGroupTotalPrice();
                    break;
            }
        }


        /// <summary>
        /// Recalculates on any property change of the set meal, including a change of selected
        /// group.
        /// </summary>
        private void DeepClonedSetMeal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CalculationGroupTotalPrice();
        }

        /// <summary>
        /// Price is the set meal's base price (0 when null), plus AddedPrice for each unit a
        /// checked dish has above its Num, plus AddedPrice once per checked replacement. Unchecked
        /// items and other groups are ignored.
        /// </summary>
        private void CalculationGroupTotalPrice()
        {
            decimal price = DeepClonedSetMeal.Price.GetValueOrDefault();
            var selectedGroup = DeepClonedSetMeal.SelectedGroup;
            var checkedMeals = selectedGroup.Meals.Where(m => m.IsChecked == true);
            foreach (var mealsItem in checkedMeals)
            {
                // Example: base 30 and a checked dish with Num 1, CurrentNum 3 and AddedPrice 5
                // adds 10. One checked replacement with AddedPrice 2 gives 42.
                var addNum = mealsItem.CurrentNum - mealsItem.Num;
                if (addNum > 0)
                    price += (mealsItem.AddedPrice * addNum);
            }

            var checkedReplaceMeals = selectedGroup.Meals.SelectMany(m => m.ReplaceMeals).Where(m => m.IsChecked == true);
            foreach (var replaceMealsItem in checkedReplaceMeals)
            {
                // A replacement contributes its AddedPrice once, whatever its CurrentNum.
                price += replaceMealsItem.AddedPrice;
            }

            // The total is stored on the selected group only; other groups keep their last
            // computed value.
            selectedGroup.TotalPrice = price;
        }
    }
}
