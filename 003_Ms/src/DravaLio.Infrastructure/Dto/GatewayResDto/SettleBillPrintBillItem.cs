/*
 * Data printed on the shift settlement ticket: totals and refunds, amounts split by category and
 * by channel, and a SettleBill2PayType breakdown of takings and refunds per payment type.
 */
namespace DravaLio.Infrastructure.Dto.GatewayResDto
{
    /// <summary>
    /// 交班轧帐单小票
    /// </summary>
    public class SettleBillPrintBillItem
    {
        /// <summary>
        /// 班次
        /// </summary>
        public int Number { get; set; }

        public long StartTime { get; set; }

        public long EndTime { get; set; }

        public decimal TotalAmt { get; set; }

        public decimal TotalReAmt { get; set; }

        public decimal TotalExcludeRechargeAmt { get; set; }

        public decimal MemberRechargeAmt { get; set; }

        public decimal FoodAmt { get; set; }

        public decimal BarAmt { get; set; }

        public decimal SetMealAmt { get; set; }

        /// <summary>
        /// Declared as decimal even though the name ends in Num, so any arithmetic on it stays in
        /// decimal.
        /// </summary>
        public decimal FixedNum { get; set; }

        public decimal ScanAmt { get; set; }

        public decimal CashDeskAmt { get; set; }

        public SettleBill2PayType SettleBill2PayType { get; set; }
    }

    /// <summary>
    /// 按支付类型的实收和退款
    /// </summary>
    public class SettleBill2PayType
    {
        /// <summary>
        /// The Wx, Ali and Cash amounts are strings while the RalnetoMember amounts are decimals,
        /// so the string ones must be parsed before any sum or comparison.
        /// </summary>
        public string WxAmt { get; set; }

        public string WxReamt { get; set; }

        public string AliAmt { get; set; }

        public string AliReamt { get; set; }

        public string CashAmt { get; set; }

        public string CashReamt { get; set; }

        public decimal RalnetoMemberAmt { get; set; }

        public decimal RalnetoMemberReamt { get; set; }
    }
}
