/*
 * A weekday name paired with a date, both kept as text, each raising change notifications through
 * Set.
 */
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.Reserve
{
    public class DayOfWeekModel : RalnetoViewModel
    {
        private string _dayOfWeekName;

        public string DayOfWeekName
        {
            get => _dayOfWeekName;
            set => Set(nameof(DayOfWeekName), ref _dayOfWeekName, value);
        }

        private string _date;

        public string Date
        {
            get => _date;
            set => Set(nameof(Date), ref _date, value);
        }
    }
}
