/*
 * Backs a reservation view that shows one Monday-to-Sunday week as a list of day entries and
 * tracks whether the reservation panel is in create or edit mode. DayOfWeekPageIndex is a week
 * offset from the current week. AfterViewLoadedInit builds the first week and subscribes to
 * PropertyChanged. From then on, each change of that index rebuilds DayOfWeekModels and reselects
 * today's entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DravaLio.WinPos.Controls;
using DravaLio.WinPos.Model.Reserve;
using DravaLio.WinPos.Views.Reserve;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Reserve
{
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        /// <summary>
        /// 是否在编辑预约页面, 空为正在展开的边距既不是编辑也不是新建
        /// </summary>
        public bool? IsEditReserve
        {
            get => _isEditReserve;
            set => Set(ref _isEditReserve, value);
        }

        public ObservableCollection<DayOfWeekModel> DayOfWeekModels
        {
            get => _dayOfWeekModels;
            set => Set(ref _dayOfWeekModels, value);
        }

        public DayOfWeekModel SelectedDayOfWeekModel
        {
            get => _selectedDayOfWeekModel;
            set => Set(ref _selectedDayOfWeekModel, value);
        }
        
        public int DayOfWeekPageIndex
        {
            get => _dayOfWeekPageIndex;
            set => Set(ref _dayOfWeekPageIndex, value);
        }

        /// <summary>
        /// Each read of these command properties builds a new RelayCommand. Going back stops at
        /// page 0, the current week, while going forward has no upper limit.
        /// </summary>
        public ICommand PrevWeekCommand => new RelayCommand(() =>
        {
            if (DayOfWeekPageIndex - 1 >= 0)
            {
                DayOfWeekPageIndex--;
            }
        });

        public ICommand NextWeekCommand => new RelayCommand((() =>
        {
            DayOfWeekPageIndex++;
        }));

        /// <summary>
        /// Create and edit set IsEditReserve to false and true; nothing here sets it back to null.
        /// </summary>
        public ICommand CreateReserveCommand => new RelayCommand(() =>
        {
            IsEditReserve = false;
        });
        
        public ICommand EditReserveCommand => new RelayCommand(() =>
        {
            IsEditReserve = true;
        });


        /// <summary>
        /// Opens the date picker modally, centered on the window that hosts IndexControl.
        /// </summary>
        public ICommand SelectDateCommand => new RelayCommand((() =>
        {
            var datePickerWindow = new DatePickerWindow
            {
                Owner = Window.GetWindow(GetView<IndexControl>()),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            datePickerWindow.ShowDialog();
        }));

        /// <summary>
        /// Fills the current week first, then subscribes, so each later change of
        /// DayOfWeekPageIndex rebuilds the list.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            QueryDayOfWeek();
            PropertyChanged += IndexControlViewModel_PropertyChanged;
        }

        private void QueryDayOfWeek()
        {
            DayOfWeekModels.Clear();
            var nowTime = DateTime.Now;
            // Maps DayOfWeek, where Sunday is 0, onto Monday = 1 through Sunday = 7: Sunday gives
            // (0+6)%7+1 = 7 and Monday gives (1+6)%7+1 = 1.
            int offsetDay = ((int) nowTime.DayOfWeek + 6) % 7 + 1;
            // Runs i over the seven days from this week's Monday to its Sunday; on a Wednesday
            // offsetDay is 3, so i goes from -2 to 4. Each page shifts the range by 7 days, so
            // page 1 covers next week.
            for (int i = (1 - offsetDay); i < (8 - offsetDay); i++)
            {
                DateTime tempDateTime = DateTime.Now.AddDays(i + DayOfWeekPageIndex * 7);
                var dtm = new DayOfWeekModel
                {
                    Date = tempDateTime.ToString("MM/dd"),
                    DayOfWeekName = tempDateTime.DayOfWeek switch
                    {
                        DayOfWeek.Sunday => "星期天",
                        DayOfWeek.Monday => "星期一",
                        DayOfWeek.Tuesday => "星期二",
                        DayOfWeek.Wednesday => "星期三",
                        DayOfWeek.Thursday => "星期四",
                        DayOfWeek.Friday => "星期五",
                        DayOfWeek.Saturday => "星期六",
                        _ => throw new ArgumentOutOfRangeException()
                    }
                };
                DayOfWeekModels.Add(dtm);
            }

            // Dates are compared as MM/dd text, so only today's entry is selected; on other pages
            // today is normally absent and the selection becomes null.
            SelectedDayOfWeekModel = DayOfWeekModels.FirstOrDefault(m => m.Date == nowTime.ToString("MM/dd"));
        }

        private void IndexControlViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DayOfWeekPageIndex):
                    QueryDayOfWeek();
                    break;
            } 
        }

        private ObservableCollection<DayOfWeekModel> _dayOfWeekModels = new ObservableCollection<DayOfWeekModel>();
        private bool? _isEditReserve;
        private DayOfWeekModel _selectedDayOfWeekModel;
        private int _dayOfWeekPageIndex;
    }
}
