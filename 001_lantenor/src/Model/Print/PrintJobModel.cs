/*
 * One print job in a list: its state, ticket type, creation time, serial number and any error.
 * State, CreateTime and ErrorMsg notify through Set; Id, TicketType and SerialNumber are plain and
 * don't.
 */
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.Print
{
    public class PrintJobModel : RalnetoViewModel
    {
        public string Id { get; set; }

        private string _state;

        public string State
        {
            get => _state;
            set => Set(nameof(State), ref _state, value);
        }

        public string TicketType { get; set; }

        private long _createTime;

        public long CreateTime
        {
            get => _createTime;
            set => Set(nameof(CreateTime), ref _createTime, value);
        }

        public long SerialNumber { get; set; }

        private string _errorMsg;

        public string ErrorMsg
        {
            get => _errorMsg;
            set => Set(nameof(ErrorMsg), ref _errorMsg, value);
        }
    }
}
