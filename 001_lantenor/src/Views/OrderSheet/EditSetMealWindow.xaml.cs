/*
 * Window for editing a set meal's item choices. The original set meal is kept until Loaded, then
 * passed to the view model. The two PreviewMouseDown handlers run before a meal or replacement
 * checkbox toggles. They keep each group's checked total (meals plus replacements) within its
 * RequiredNum. They cancel the click by marking the event handled, which stops the click from
 * reaching the control so its checked state stays as set here. Both handlers share the same
 * counting rule, so a change to one usually needs the same change in the other.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.ViewModel.OrderSheet;
using MealsItem = DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal.MealsItem;
using ReplaceMealsItem = DravaLio.Infrastructure.Dto.GatewayResDto.SetMeal.ReplaceMealsItem;


namespace DravaLio.WinPos.Views.OrderSheet
{
    public partial class EditSetMealWindow : Window
    {
        private EditSetMealWindowViewModel _viewModel;
        /// <summary>
        /// Held only so the Loaded handler can give it to the view model's AfterViewLoadedInit.
        /// </summary>
        private readonly SetMealList _originalSetMeal;
        
        /// <summary>
        /// 深拷贝的套餐数据
        /// </summary>
        public SetMealList DeepClonedSetMeal { get; set; }
        
        public EditSetMealWindow(SetMealList originalSetMeal)
        {
            InitializeComponent();
            _originalSetMeal = originalSetMeal;
            Loaded += EditSetMealWindow_Loaded;
        }

        private void EditSetMealWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel = DataContext as EditSetMealWindowViewModel;
            _viewModel.SetView(this);
            _viewModel.AfterViewLoadedInit(_originalSetMeal); // 传递需要编辑的套餐
        }

        /// <summary>
        /// Clicking a row focuses the row itself, then moves keyboard focus on to the next element
        /// in tab order from it.
        /// </summary>
        private void SelectRowDetails(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridRow row)) return;

            row.Focusable = true;
            row.Focus();
            FocusNavigationDirection direction = FocusNavigationDirection.Next;
            var request = new TraversalRequest(direction);
            if (Keyboard.FocusedElement is UIElement focusedElement)
            {
                focusedElement.MoveFocus(request);
            }

        }

        /// <summary>
        /// IsChecked still holds the value from before the click, so false means the meal is about
        /// to be checked and true means it is about to be unchecked.
        /// </summary>
        private void Meal_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var meal = (sender as FrameworkElement)?.DataContext as MealsItem;
            GourpsItem gourpsItem = meal.OwnerGourpsItem;
            var n = gourpsItem.RequiredNum;

            if (meal.IsChecked == false)
            {
                //取消选择
                foreach (ReplaceMealsItem replaceMealsItem in meal.ReplaceMeals)
                {
                    replaceMealsItem.IsChecked = false;
                    replaceMealsItem.CurrentNum = replaceMealsItem.Num;
                }

                // With one required item the group acts like a radio list: this meal is checked
                // directly, every other meal and every replacement is cleared, and the click is
                // handled so the control does not toggle it back.
                if (n == 1)
                {
                    //必选1个商品的情况
                    //反选其他商品
                    foreach (MealsItem mealsItem in gourpsItem.Meals)
                    {
                        if (mealsItem == meal)
                        {
                            mealsItem.IsChecked = true;
                        }
                        else
                        {
                            mealsItem.IsChecked = false;
                        }

                        mealsItem.CurrentNum = mealsItem.Num;

                        //反选替换商品
                        foreach (ReplaceMealsItem replaceMealsItem in mealsItem.ReplaceMeals)
                        {
                            replaceMealsItem.IsChecked = false;
                            replaceMealsItem.CurrentNum = replaceMealsItem.Num;
                        }
                    }

                    e.Handled = true;
                    return;
                }
                
                //当选择人数少于需要人数
                var mealsCheckedCount = gourpsItem.Meals.Count(m=> m.IsChecked) + 1;
                var replaceMealsCheckedCount = gourpsItem.Meals.SelectMany(m=>m.ReplaceMeals).Count(m=> m.IsChecked);

                if (mealsCheckedCount + replaceMealsCheckedCount > n)
                {
                    Application.Current.ShowWarning( $"当前只能选择{n}个商品");
                    e.Handled = true;
                }

            }
            else
            {
                //当选择人数多于需要人数
                var mealsCheckedCount = gourpsItem.Meals.Count(m => m.IsChecked);
                var replaceMealsCheckedCount = gourpsItem.Meals
                    .SelectMany(m => m.ReplaceMeals).Count(m => m.IsChecked);

                var checkedNum = mealsCheckedCount + replaceMealsCheckedCount;
                if (n == checkedNum && gourpsItem.Meals.Count == n)
                {
                    Application.Current.ShowWarning($"当前必选{n}个商品");
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same counting rules as Meal_PreviewMouseDown, applied to a replacement item and its
        /// owning meal and group.
        /// </summary>
        private void ReplaceMeal_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var replaceMeal = (sender as FrameworkElement)?.DataContext as ReplaceMealsItem;
            MealsItem meal = replaceMeal.OwnerMealsItem;
            GourpsItem gourpsItem = meal.OwnerGourpsItem;
            var n = gourpsItem.RequiredNum;

            // Choosing a replacement clears its owning meal and the meal's other replacements and
            // resets their CurrentNum. The meal and its replacements are therefore counted as one
            // at most.
            if (replaceMeal.IsChecked == false)
            {
                meal.IsChecked = false;
                meal.CurrentNum = meal.Num;

                foreach (ReplaceMealsItem replaceMealsItem
                         in meal.ReplaceMeals.Where(otherReplaceMeal=> otherReplaceMeal != replaceMeal))
                {
                    replaceMealsItem.IsChecked = false;
                    replaceMealsItem.CurrentNum = replaceMealsItem.Num;
                }

                var mealsCheckedCount = gourpsItem.Meals.Count(m=> m.IsChecked);
                // The +1 counts the replacement being checked; this replacement is still unchecked
                // at this point and so is not yet in the count.
                var replaceMealsCheckedCount = gourpsItem.Meals.SelectMany(m=>m.ReplaceMeals)
                    .Count(m=> m.IsChecked) + 1;

                if (mealsCheckedCount + replaceMealsCheckedCount > n)
                {
                    Application.Current.ShowWarning($"当前只能选择{n}个商品");
                    e.Handled = true;
                }
            }
            else
            {
                var mealsCheckedCount = gourpsItem.Meals.Count(m => m.IsChecked);
                var replaceMealsCheckedCount = gourpsItem.Meals
                    .SelectMany(m => m.ReplaceMeals).Count(m => m.IsChecked);

                var checkedNum = mealsCheckedCount + replaceMealsCheckedCount;
                // Checked meals and replacements together can be at most n, so this refuses the
                // uncheck in the same case as for meals.
                if (n == checkedNum && gourpsItem.Meals.Count == n)
                {
                    Application.Current.ShowWarning($"当前必选{n}个商品");
                    e.Handled = true;
                }

            }
        }
    }
}
