/*
 * Lets the user pick a reason from a short list and hands it back to the IgnoreJdReasonWindow
 * through its ReturnValue before closing the dialog with true; closing instead returns false.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using DravaLio.WinPos.Views.Wine;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    public class IgnoreJdReasonWindowViewModel : RalnetoViewModel,ITransientDependency
    {
        private ObservableCollection<string> _reasons = new ObservableCollection<string>();
        public ObservableCollection<string> Reasons
        {
            get => _reasons;
            set => Set(()=>Reasons,ref _reasons, value);
        }
        private string _selectedReason;

        public string SelectedReason
        {
            get => _selectedReason;
            set => Set(()=>SelectedReason, ref _selectedReason, value);
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(()=>this.SetDialogResult(false));

        internal void ExecuteSure()
        {
            // SelectedReason may still be null if nothing was chosen; the view receives it as is.
            this.GetView<IgnoreJdReasonWindow>().ReturnValue = SelectedReason;
            this.SetDialogResult(true);
        }

        internal void AfterViewLoadedInit()
        {
            // Appends without clearing, so a second call duplicates the entries.
            Reasons.Add("顾客错点");
            Reasons.Add("其他");
        }
    }
}
