/*
 * Bill row model mapped from QueryBillRowsItem, adding no members of its own.
 */
using Abp.AutoMapper;
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.WinPos.Model.Bill
{
    [AutoMapFrom(typeof(QueryBillRowsItem))]
    public class QueryBillRowsItemModel : QueryBillRowsItem
    {
    }
}
