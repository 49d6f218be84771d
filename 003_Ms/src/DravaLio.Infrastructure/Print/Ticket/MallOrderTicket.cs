/*
 * Builds a byte-command receipt for a mall delivery order. It prints the store name, serial
 * number, expected arrival, order time and remark, then the goods by category, the delivery fee
 * and totals, and finally the address, phone, order number and print time. As in the drink
 * receipt, text goes through Utf8ToGb2312 into a list of byte arrays interleaved with EscPosCmd
 * sequences, and ComposeCommandSequence joins them. PaperWidth only chooses the divider length,
 * while the goods table uses fixed column widths. OrderDeliveryInfo is read several times and must
 * not be null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Print.Device;
using Abp.Extensions;

namespace DravaLio.Infrastructure.Print.Ticket
{
    public class MallOrderTicket : IMallOrderTicket
    {
        public byte[] GenerateCmd(MallPayOrderReceiptVo printMallOrderDto, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            var handWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var paperLine = handWareArgs.PaperLine;
            var paperWidth = handWareArgs.PaperWidth;
            var retvals = new List<byte>();
            // The loop runs once, producing one copy that ends with a feed and a cut.
            for (var j = 0; j < 1; j++)
            {
                // The serial number is sent between two raw GS sequences whose last bytes are 3
                // and then 0; the closing one comes right after the number, so the lines that
                // follow are not printed under the first one's setting.
                var bytesCmdTemp = new List<byte[]>() {EscPosCmd.Init,
                        EscPosCmd.AlignCenter,
                        EscPosCmd.DoubleHeightWidth,
                        storeName.Utf8ToGb2312(),
                        EscPosCmd.UnDoubleHeightWidth,
                        EscPosCmd.NewLines(1),
                        (paperWidth==80?"------------------------------------------------":"-------------------------------").Utf8ToGb2312(),
                        EscPosCmd.NewLines(1),
                        EscPosCmd.AlignCenter,
                        new byte[] { EscPosCmd.GS, 33, 3},
                        ("-" + serialNumber + "号-").Utf8ToGb2312(),
                        new byte[] { EscPosCmd.GS, 33, 0 }};
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // EstimateArriveTime is printed as stored, without the eight-hour shift that is
                // applied to CreateTime below.
                var estimateArriveTime = printMallOrderDto.OrderDeliveryInfo.EstimateArriveTime;
                bytesCmdTemp.Add(("期望送达时间:" + estimateArriveTime).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(EscPosCmd.AlignLeft);
                // CreateTime is moved forward eight hours and formatted yy/MM/dd HH:mm, which
                // gives a two-digit year and no seconds; the slash and colon follow the current
                // culture's separators.
                var time = printMallOrderDto.CreateTime.ToDateTime();
                time = time.AddHours(8);
                string createTimeStr = time.ToString("yy/MM/dd HH:mm");
                bytesCmdTemp.Add((("下单时间：" + createTimeStr)).Utf8ToGb2312());

                // The remark line is added only when Remark is non-empty, and it prints double
                // size.
                if (!String.IsNullOrEmpty(printMallOrderDto.Remark))
                {
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                    bytesCmdTemp.Add(("备注：" + printMallOrderDto.Remark).Utf8ToGb2312());
                    bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                }

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(EscPosCmd.AlignLeft);
                // The header widths are fixed at 11 + 4 + 7 = 22 characters whatever the
                // PaperWidth; PadRight and PadLeft count characters and never truncate, so longer
                // text pushes later columns right.
                bytesCmdTemp.Add(("商品".PadRight(11) + "数量".PadLeft(4) + "小计(元)".PadLeft(7)).Utf8ToGb2312());

                // Categories and their goods are flattened in order. Each good prints its name on
                // one line, then a row of 11 spaces, the count right-aligned in 4 and the
                // discounted total right-aligned in 7. For example, count 2 and total 15.5 give 11
                // spaces, three spaces and 2, then three spaces and 15.5.
                foreach (ReceiptCommodityTypesItem storeOrderInfoCommodityTypesItem in printMallOrderDto.ReceiptCommodityTypes)
                {
                    foreach (ReceiptCommoditiesItem storeOrderInfoCommodity in storeOrderInfoCommodityTypesItem.ReceiptCommodities)
                    {
                        bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                        bytesCmdTemp.Add((storeOrderInfoCommodity.Name).Utf8ToGb2312());

                        bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                        // InvariantCulture keeps a period as the decimal mark whatever the current
                        // culture is.
                        bytesCmdTemp.Add((string.Empty.PadRight(11) + storeOrderInfoCommodity.GoodsCount.ToString().PadLeft(4) + storeOrderInfoCommodity.TotalDiscountedPrice.ToString(CultureInfo.InvariantCulture).PadLeft(7)).Utf8ToGb2312());
                    }
                }
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // A null DeliveryPrice prints as "-", while an empty string prints nothing after
                // the label.
                bytesCmdTemp.Add(("配送费：" + (printMallOrderDto.OrderDeliveryInfo.DeliveryPrice ?? "-")).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // The totals line uses the order's own GoodsCount and OriginalPrice rather than
                // sums of the rows above.
                var commodityPriceTemp = $"共{printMallOrderDto.GoodsCount}件 合计:{printMallOrderDto.OriginalPrice}";
                bytesCmdTemp.Add(commodityPriceTemp.Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // The address and the contact phone are each printed double size and closed with
                // UnDoubleHeightWidth, so the divider after them is normal size.
                bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                bytesCmdTemp.Add((printMallOrderDto.OrderDeliveryInfo.Address).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                bytesCmdTemp.Add((printMallOrderDto.OrderDeliveryInfo.ContactPhone).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("订单号：" + printMallOrderDto.OrderDeliveryInfo.OrderNumber).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // The print time is local DateTime.Now without the eight-hour shift, shown as
                // month-day and time with seconds.
                bytesCmdTemp.Add(("打印时间：" + DateTime.Now.ToString("MM-dd HH:mm:ss")).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                // The paperLine feed comes before CutPaper so the blank lines are printed before
                // the cut.
                bytesCmdTemp.Add(EscPosCmd.NewLines(paperLine));
                bytesCmdTemp.Add(EscPosCmd.CutPaper);
                var bytes = EscPosCmd.ComposeCommandSequence(bytesCmdTemp);
                retvals.AddRange(bytes);
            }

            return retvals.ToArray();
        }
    }
}
