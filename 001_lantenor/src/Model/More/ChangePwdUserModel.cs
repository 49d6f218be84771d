/*
 * Holds the old password and the new one typed twice for a password change form. Nothing here
 * compares NewPwd with NewPwdRepeat or checks the old password.
 */
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.More
{
    public class ChangePwdUserModel : RalnetoViewModel
    {
        private string _oldPwd;

        public string OldPwd
        {
            get => _oldPwd;
            set => Set(nameof(OldPwd), ref _oldPwd, value);
        }

        private string _newPwd;

        public string NewPwd
        {
            get => _newPwd;
            set => Set(nameof(NewPwd), ref _newPwd, value);
        }

        private string _newPwdRepeat;

        public string NewPwdRepeat
        {
            get => _newPwdRepeat;
            set => Set(nameof(NewPwdRepeat), ref _newPwdRepeat, value);
        }
    }
}
