/*
 * Drives each receipt generator with small sample orders and a sample network printer with paper
 * width 80. The returned bytes are decoded as GB2312, and the checks look for substrings, so both
 * the printed text and the exact space padding of columns are pinned. Cut is treated as the
 * per-slip marker: counting it gives the number of slips, and splitting on it separates them. The
 * cloud-ticket variants are checked apart from the others, because they return URL-escaped UTF-8
 * markup instead of printer bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Print.Ticket;
using Xunit;

namespace DravaLio.Tests
{
    [Collection("Abp")]
    public class TicketTests
    {
        private const string Store = "龙门酒家";
        /// <summary>
        /// Each slip is expected to contain this sequence once, so counting it gives the number of
        /// slips produced.
        /// </summary>
        private const string Cut = "\u001dVB\0";

        public TicketTests(AbpFixture fixture)
        {
        }

        /// <summary>
        /// The generators read device data from the Properties JSON; the test ticket below echoes
        /// PointType and Port from it. alonePrint switches the kitchen slip to one slip per dish.
        /// </summary>
        private static DeviceDto Device(bool alonePrint = false)
        {
            return new DeviceDto
            {
                Id = "p1",
                DeviceName = "厨房",
                IsAlonePrint = alonePrint,
                Properties = "{\"PointType\":3,\"Address\":\"127.0.0.1\",\"Port\":9100,\"PaperWidth\":80,\"PaperLine\":2}"
            };
        }

        private static string Gb(byte[] bytes)
        {
            // .NET Core ships without the GB2312 code page, so the code-pages provider must be
            // registered before GetEncoding can find it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding("GB2312").GetString(bytes);
        }

        private static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences from the characters lost by removing them:
            // "ab-ab" with "ab" loses 4 characters, and 4 / 2 = 2.
            return (text.Length - text.Replace(part, string.Empty).Length) / part.Length;
        }

        private static string Sp(int n)
        {
            return new string(' ', n);
        }

        /// <summary>
        /// One category holds a dish that was partly refunded (2 ordered, 1 refunded) and one that
        /// was partly given free, so both bracket annotations and a net quantity appear.
        /// </summary>
        private static List<ReceiptCommodityTypesItem> Dishes()
        {
            return new List<ReceiptCommodityTypesItem>
            {
                new ReceiptCommodityTypesItem
                {
                    CommodityTypeName = "热菜",
                    ReceiptCommodities = new List<ReceiptCommoditiesItem>
                    {
                        new ReceiptCommoditiesItem { Name = "宫保鸡丁", GoodsCount = 2, RefundCount = 1, UnitMeasurement = "份", TotalDiscountedPrice = 36.00m },
                        new ReceiptCommoditiesItem { Name = "鱼香肉丝", GoodsCount = 1, GiveCount = 1, UnitMeasurement = "份", TotalDiscountedPrice = 0m }
                    }
                }
            };
        }

        private static MallPayOrderReceiptVo Receipt()
        {
            return new MallPayOrderReceiptVo
            {
                OrderNumber = "NO20240001", TableNum = "A1", Remark = "少辣", GoodsCount = 3,
                OriginalPrice = 100m, DiscountedPrice = 90m, GivePrice = 5m,
                ReceiptCommodityTypes = Dishes(),
                SetMeals = new List<ReceiptSetMealsItem>
                {
                    new ReceiptSetMealsItem
                    {
                        SetMealName = "双人餐", SetMealCount = 1, TotalPrice = 88m,
                        SetMealCommodities = new List<ReceiptSetMealCommoditiesItem>
                        {
                            new ReceiptSetMealCommoditiesItem { CommodityName = "米饭", GoodsCount = 2 },
                            new ReceiptSetMealCommoditiesItem { CommodityName = "可乐", GoodsCount = 2, SetMealAddNum = 1, SetMealAddPrice = 3m },
                            new ReceiptSetMealCommoditiesItem { CommodityName = "雪碧", GoodsCount = 1, Replace = true, SetMealAddPrice = 1m }
                        }
                    }
                },
                OrderDeliveryInfo = new ReceiptOrderDeliveryInfo
                {
                    OrderNumber = "WM001", EstimateArriveTime = "12:30", DeliveryPrice = "5", Address = "人民路1号", ContactPhone = "13800000000"
                }
            };
        }

        [Fact]
        public void Place_ticket_prints_kitchen_slip_and_bill_and_one_slip_per_dish_when_alone()
        {
            var model = new MallPayOrderPlaceOrderReceiptVo { OrderNumber = "NO20240001", TableNum = "A1", Remark = "少辣", ReceiptCommodityTypes = Dishes() };

            // Passing 0 as the last argument gives the kitchen slip without prices; on a device
            // not set to print alone, all dishes share one slip.
            var slip = Gb(((IPlaceTicket)new PlaceTicket()).GenerateCmd(model, Store, 12, Device(), 0));
            Assert.Contains("\u001b!0" + Store, slip);
            Assert.Contains("落单#12", slip);
            Assert.Contains("订单号：NO20240001", slip);
            Assert.Contains("桌号：A1", slip);
            Assert.Contains("整单备注：少辣", slip);
            Assert.Contains("-热菜-", slip);
            Assert.Contains("品名" + Sp(32) + "数量" + Sp(8), slip);
            Assert.Contains("宫保鸡丁[点2/退1]", slip);
            Assert.Contains("鱼香肉丝[点1/赠1]", slip);
            // 宫保鸡丁 nets to 2 − 1 = 1 and is printed with its unit; the bill check below shows this
            // 1份 on the same line as its 36.00 subtotal.
            Assert.Contains(Sp(36) + "1份" + Sp(9), slip);
            Assert.Equal(1, Count(slip, Cut));

            // Passing 1 gives the priced bill; the alone flag does not split it, as the single cut
            // shows.
            var bill = Gb(new PlaceTicket().GenerateCmd(model, Store, 12, Device(true), 1));
            Assert.Contains("点菜单#12", bill);
            Assert.Contains("品名" + Sp(20) + "数量" + Sp(8) + Sp(8) + "小计", bill);
            Assert.Contains(Sp(24) + "1份" + Sp(9) + Sp(7) + "36.00", bill);
            Assert.Equal(1, Count(bill, Cut));

            // The kitchen slip on an alone-print device gives each dish its own headed slip, so
            // two dishes give two cuts and two titles.
            var alone = Gb(new PlaceTicket().GenerateCmd(model, Store, 12, Device(true), 0));
            Assert.Equal(2, Count(alone, Cut));
            Assert.Equal(2, Count(alone, "落单#12"));
            // Splitting on the cut yields the slips in dish order; the text after the last cut is
            // not checked.
            var slips = alone.Split(Cut);
            Assert.Contains("宫保鸡丁", slips[0]);
            Assert.DoesNotContain("鱼香肉丝", slips[0]);
            Assert.Contains("鱼香肉丝", slips[1]);
        }

        [Fact]
        public void Prev_statement_and_detail_tickets_print_lines_set_meals_and_totals()
        {
            // Both statements share one layout, so the same checks run over each, with the
            // expected title as the key.
            var tickets = new Dictionary<string, Func<MallPayOrderReceiptVo, byte[]>>
            {
                ["预结账单"] = m => ((IPrevStatementTicket)new PrevStatementTicket()).GenerateCmd(m, Store, 7, Device()),
                ["消费明细单"] = m => ((IDetailTicket)new DetailTicket()).GenerateCmd(m, Store, 7, Device())
            };
            foreach (var ticket in tickets)
            {
                var text = Gb(ticket.Value(Receipt()));
                Assert.Contains(Store, text);
                Assert.Contains(ticket.Key, text);
                Assert.Contains("流水号：7", text);
                Assert.Contains("桌号：A1", text);
                Assert.Contains("品名" + Sp(24) + "数量" + Sp(3) + Sp(8) + "小计", text);
                Assert.Contains("宫保鸡丁[点2/退1]", text);
                // Set-meal lines: the meal row shows its count and total, and member rows are
                // indented. 可乐, with an add-on count, gets the prefix [加], and 雪碧, with Replace
                // set, gets [替]. An add-on price is printed in brackets, while 米饭 has none and
                // leaves that column blank.
                Assert.Contains("[套]双人餐" + Sp(18) + "1" + Sp(6) + Sp(10) + "88", text);
                Assert.Contains("  米饭" + Sp(22) + "2" + Sp(6) + Sp(12), text);
                Assert.Contains("  [加]可乐" + Sp(18) + "2" + Sp(6) + Sp(9) + "[3]", text);
                Assert.Contains("  [替]雪碧" + Sp(18) + "1" + Sp(6) + Sp(9) + "[1]", text);
                // The expected totals show that set meals are added to the order price. Original
                // price is 100 + 88 = 188, discount is 100 − 90 = 10, and 188 − 10 = 178 is
                // payable; the given amount 5 is only listed.
                Assert.Contains("订单原价：188", text);
                Assert.Contains("优惠：10", text);
                Assert.Contains("优惠后：178", text);
                Assert.Contains("账单赠送：5", text);
                Assert.Contains("应付款：178", text);
                Assert.Equal(1, Count(text, Cut));
            }
        }

        [Fact]
        public void Takeaway_reprint_and_shift_tickets_print_their_data()
        {
            // On the takeaway slip the serial 12 becomes the heading number, and delivery data,
            // including the order number WM001, comes from OrderDeliveryInfo.
            var mall = Gb(((IMallOrderTicket)new MallOrderTicket()).GenerateCmd(Receipt(), Store, 12, Device()));
            Assert.Contains("-12号-", mall);
            Assert.Contains("期望送达时间:12:30", mall);
            Assert.Contains("备注：少辣", mall);
            Assert.Contains("宫保鸡丁", mall);
            Assert.Contains("数量  小计(元)", mall);
            // Here the quantity column shows the ordered count 2, not the net 1 used on kitchen
            // slips, next to the 36.00 subtotal.
            Assert.Contains(Sp(11) + "   2  36.00", mall);
            Assert.Contains("配送费：5", mall);
            // Count and sum come straight from GoodsCount 3 and OriginalPrice 100, without the 88
            // set-meal total that the statements add.
            Assert.Contains("共3件 合计:100", mall);
            Assert.Contains("人民路1号", mall);
            Assert.Contains("13800000000", mall);
            Assert.Contains("订单号：WM001", mall);

            var again = new PrintAginReceiptVo { OrderNumber = "NO20240001", TableNum = "A1", AgainPrintNum = 2, ReceiptCommodityTypes = Dishes() };
            var agin = Gb(((IPrintAginTicket)new PrintAginTicket()).GenerateCmd(again, Store, 8, Device()));
            Assert.Contains("流水号：8", agin);
            Assert.Contains("品名" + Sp(32) + "数量" + Sp(8), agin);
            Assert.Contains(Sp(36) + "1份" + Sp(9), agin);
            // AgainPrintNum is printed as the reprint counter, while the dish block keeps the
            // kitchen slip layout checked above.
            Assert.Contains("[第2次打印]", agin);

            var bill = new SettleBillPrintBillItem
            {
                Number = 3, TotalAmt = 300m, TotalReAmt = 20m, TotalExcludeRechargeAmt = 250m, MemberRechargeAmt = 50m,
                SettleBill2PayType = new SettleBill2PayType { WxAmt = "100", WxReamt = "20", CashAmt = "200", RalnetoMemberAmt = 0m }
            };
            var shift = Gb(((IPrintBillTicket)new PrintBillTicket()).GenerateCmd(bill, Store, 9, Device()));
            Assert.Contains("交班轧帐单", shift);
            Assert.Contains("班次：3", shift);
            // Each pay-type row pairs an amount with its refund (100 and 20 for 微信); the total row
            // shows TotalAmt 300 and TotalReAmt 20.
            Assert.Contains("微信" + Sp(7) + "100" + Sp(14) + "20" + Sp(15), shift);
            Assert.Contains("总计" + Sp(7) + "300" + Sp(14) + "20" + Sp(15), shift);
            // Revenue is TotalExcludeRechargeAmt 250, with the 50 member recharge listed on its
            // own line.
            Assert.Contains("营收总额：250", shift);
            Assert.Contains("会员充值：50", shift);

            var test = Gb(((ITestTicket)new TestTicket()).GenerateCmd(Device()));
            Assert.Contains("设备名称：厨房", test);
            // The test page echoes the Properties JSON: PointType 3 is printed followed by the
            // label 网络, and the port 9100 is shown as well.
            Assert.Contains("端口类型：3,网络", test);
            Assert.Contains("网络端口：9100", test);
        }

        [Fact]
        public void Drink_storage_tickets_head_save_and_take_out_slips()
        {
            // One model serves both drink slips. Type is SAVE even for the take-out slip, which
            // still prints its own title, so the title comes from the ticket class and not from
            // Type.
            var model = new DrinkStorageReceiptVo
            {
                Type = "SAVE", Time = 1700000000000, CreateUserName = "王五", Name = "李四", TableNum = "B2", Phone = "13900000000", CardNum = "C001",
                List = new List<DrinkItem>
                {
                    new DrinkItem { CommodityName = "青岛啤酒", Count = 6, Unit = "瓶", ExpireTime = 1800000000000, CardNum = "C001" }
                }
            };

            var save = Gb(((IDrinkStorageSaveTicket)new DrinkStorageSaveTicket()).GenerateCmd(model, Store, 5, Device()));
            Assert.Contains("存酒单", save);
            Assert.Contains("流水号：5", save);
            Assert.Contains("酒卡号：C001", save);
            Assert.Contains("存酒人：李四", save);
            Assert.Contains("桌号：B2", save);
            Assert.Contains("酒水名称" + Sp(16) + "存入" + Sp(8) + Sp(8) + "单位", save);
            Assert.Contains("青岛啤酒", save);
            // Under the header, the name column is padded to 24 characters, followed by the stored
            // count 6 and then the unit 瓶.
            Assert.Contains(Sp(24) + "6" + Sp(11) + Sp(10) + "瓶", save);

            var take = Gb(((IDrinkStorageOutTicket)new DrinkStorageOutTicket()).GenerateCmd(model, Store, 6, Device()));
            Assert.Contains("取酒单", take);
            Assert.DoesNotContain("存酒单", take);
            Assert.Contains("取酒人：李四", take);
            Assert.Contains("酒卡号：C001", take);
            Assert.Contains(Sp(24) + "6" + Sp(11) + Sp(10) + "瓶", take);

            // The cloud variants return URL-escaped UTF-8 text with tag markup, so the bytes are
            // decoded and unescaped before checking that the store name and the title open the
            // slip.
            var feieSave = Uri.UnescapeDataString(Encoding.UTF8.GetString(((IDrinkStorageSaveFeiECloudTicket)new DrinkStorageSaveFeiECloudTicket()).GenerateCmd(model, Store, 5, Device())));
            Assert.StartsWith($"<CB>{Store}</CB><BR><C>存酒单</C><BR>", feieSave);
            Assert.Contains("<B>酒卡号:C001</B>", feieSave);
            Assert.Contains("<B>青岛啤酒</B>", feieSave);

            var feieOut = Uri.UnescapeDataString(Encoding.UTF8.GetString(((IDrinkStorageOutFeiECloudTicket)new DrinkStorageOutFeiECloudTicket()).GenerateCmd(model, Store, 6, Device())));
            Assert.StartsWith($"<CB>{Store}</CB><BR><C>取酒单</C><BR>", feieOut);
            Assert.Contains("<B>青岛啤酒</B>", feieOut);
        }
    }
}
