/*
 * Runs a dialog for entering an order remark, offering three preset tags to choose from.
 * Confirming passes the remark text back through the view's ReturnValue and closes with true;
 * closing any other way returns false.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Views.OrderSheet;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    public class OrderRemarkWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private string _remark;
        private ObservableCollection<string> _remarkTags = new ObservableCollection<string>();

        public ObservableCollection<string> RemarkTags
        {
            get { return _remarkTags; }
            set => Set(nameof(RemarkTags), ref _remarkTags, value);
        }

        public string Remark
        {
            get { return _remark; }
            set => Set(nameof(Remark), ref _remark, value);
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });

        internal void ExecuteSure()
        {
            // Remark is passed back as it stands, including null when nothing was entered.
            GetView<OrderRemarkWindow>().ReturnValue = Remark;
            SetDialogResult(true);
        }

        /// <summary>
        /// Each call appends the three preset tags again, so this should run once per dialog.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            RemarkTags.Add("少油");
            RemarkTags.Add("少葱");
            RemarkTags.Add("请快一些");
        }
    }
}
