/*
 * One unit for bulk drink storage, as a display name and a string value.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 散装存酒单位
    /// </summary>
    public class UnitFindUnCompleteResDto
    {
        public string UnitName { get; set; }

        public string UnitValue { get; set; }
    }
}
