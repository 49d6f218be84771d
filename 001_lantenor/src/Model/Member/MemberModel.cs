/*
 * Member details for binding: name, phone, sex and birth date, each set through Set.
 */
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.Member
{
    public class MemberModel : RalnetoViewModel
    {
        private string _memberName;

        public string MemberName
        {
            get => _memberName;
            set => Set(nameof(MemberName), ref _memberName, value);
        }

        private string _phone;

        public string Phone
        {
            get => _phone;
            set => Set(nameof(Phone), ref _phone, value);
        }

        private int? _sex;

        public int? Sex
        {
            get => _sex;
            set => Set(nameof(Sex), ref _sex, value);
        }

        /// <summary>
        /// Birth is kept as text; nothing here parses it or checks that it is a date.
        /// </summary>
        private string _birth;

        public string Birth
        {
            get => _birth;
            set => Set(nameof(Birth), ref _birth, value);
        }
    }
}
