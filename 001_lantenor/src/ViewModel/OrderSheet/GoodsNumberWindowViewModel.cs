/*
 * Edits the quantity of the goods currently selected in a table's local order and hands the result
 * back through the dialog window. AfterViewLoadedInit seeds Number from the selection, Add and
 * Reduce change it, Sure closes the window with Number as ReturnValue, and Close returns null.
 */
using System.Windows.Input;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    /// <summary>
    /// 修改菜品数量
    /// </summary>
    public class GoodsNumberWindowViewModel : RalnetoViewModel,ITransientDependency
    {
        private BookTableModel _selectedBookTableModel;
        private int _number;

        public BookTableModel SelectedBookTableModel
        {
            get => _selectedBookTableModel;
            set => Set(ref _selectedBookTableModel, value);
        }

        public int Number
        {
            get => _number;
            set => Set(ref _number, value);
        }

        public ICommand SureCommand
        {
            get
            {
                return new RelayCommand(ExecuteSure, false);
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    var goodsNumberWindow = this.GetView<GoodsNumberWindow>();
                    goodsNumberWindow.ReturnValue = null;
                    goodsNumberWindow.DialogResult = false;
                }, false);
            }
        }

        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Number += 1;
                }, false);
            }
        }

        public ICommand ReduceCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Reduce never takes Number below 1: at 2 it becomes 1, and at 1 it stays 1.
                    // Add has no upper limit.
                    if (Number - 1 >= 1)
                    {
                        Number -= 1;
                    }
                }, false);
            }
        }

        internal void ExecuteSure()
        {
            var goodsNumberWindow = this.GetView<GoodsNumberWindow>();
            goodsNumberWindow.ReturnValue = Number;
            goodsNumberWindow.DialogResult = true;
        }

        /// <summary>
        /// Needs SelectedBookTableModel with a LocalOrder and a selected goods group. When the
        /// group is a null set meal group, the count of its selected goods is used; otherwise the
        /// group's own Num is used.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            var setMealGroup = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup;
            Number = setMealGroup.IsNullSetMealGroup ? setMealGroup.SelectedGoodsModel.GoodsCount : setMealGroup.Num;
        }
    }
}
