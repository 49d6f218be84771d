namespace DravaLio.WinPos.Model.Enum
{
    /// <summary>
    /// 寄酒类型
    /// </summary>
    public enum JdTypeEnum : uint
    {
        /// <summary>
        /// Each member carries two display texts. All is 0, the default, and means every type.
        /// </summary>
        [StatusEnumDisplayValue("全部", "")]
        All,

        /// <summary>
        /// 寄酒
        /// </summary>
        [StatusEnumDisplayValue("寄酒", "入库")]
        SaveWine,

        /// <summary>
        /// 取酒
        /// </summary>
        [StatusEnumDisplayValue("取酒", "出库")]
        OutWine
    }
}
