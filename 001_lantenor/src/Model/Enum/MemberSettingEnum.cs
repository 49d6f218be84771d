namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 会员管理中会员设置的一级菜单
    /// </summary>
    public enum MemberSettingEnum : uint
    {
        /// <summary>
        /// 会员级别
        /// </summary>
        [StatusEnumDisplayValue("会员级别")]
        MemberLevel = 1,

        /// <summary>
        /// 活动管理
        /// </summary>
        [StatusEnumDisplayValue("活动管理")]
        Activity = 2,

        /// <summary>
        /// 会员密码
        /// </summary>
        [StatusEnumDisplayValue("会员密码设置")]
        Password = 3
    }
}
