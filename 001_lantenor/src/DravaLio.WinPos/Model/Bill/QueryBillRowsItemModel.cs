using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.WinPos.Model.Bill
{
    public class QueryBillRowsItemModel : QueryBillRowsItem
    {
    }
}
