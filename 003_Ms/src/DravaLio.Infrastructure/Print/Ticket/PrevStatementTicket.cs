/*
 * Builds the printer command bytes for a pre-checkout bill. The ticket has a header (store, serial
 * number, order number, table, order time and remark), the rows of each commodity type, set meals
 * with their sub-dishes, a totals section, the store name, the print time and a cut. Chunks
 * collect in a byte-array list that EscPosCmd.ComposeCommandSequence joins. Set-meal prices are
 * summed while their rows are written, and that sum feeds the original, after-discount and payable
 * amounts. The totals therefore have to stay after the set-meal section.
 */
namespace DravaLio.Infrastructure.Print.Ticket
{
    using System;
    using Device;
    using Dto.GatewayResDto;
    using Func.Extensions;
    using Abp.Extensions;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Has no fields; each call builds its output from its arguments and the current time.
    /// </summary>
    public class PrevStatementTicket : IPrevStatementTicket
    {
        /// <summary>
        /// 生成预结账指令
        /// </summary>
        /// <param name="model">预结账打印实体</param>
        /// <param name="storeName">店铺名字</param>
        /// <param name="serialNumber">流水号</param>
        /// <param name="deviceDto">打印设备实体</param>
        /// <returns>打印指令</returns>
        public byte[] GenerateCmd(MallPayOrderReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            // The paper width and feed lines come from the device's Properties. Only a width of 80
            // selects the wide layout.
            var prop = deviceDto.Properties.ToJson<PrinterHandWareArgs>();

            // Sets the number of passes through the loop below. At 1, exactly one copy of the bill
            // is produced.
            const int space = 1;
            var paperLine = prop.PaperLine;
            var paperWidth = prop.PaperWidth;
            List<byte> bufferList = new List<byte>();
            // Each pass appends a complete ticket, including its own cut, to bufferList.
            for (var spaceIndex = 0; spaceIndex < space; spaceIndex++)
            {
                // The header is centred for the store name and the title, then switches to left
                // alignment for the separator and the order details.
                List<byte[]> buffer = new List<byte[]>
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,
                    storeName.Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    EscPosCmd.AlignCenter,
                    "预结账单".Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    EscPosCmd.AlignLeft,
                    ((paperWidth == 80
                        ? "------------------------------------------------"
                        : "-------------------------------")).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("流水号：" + serialNumber).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("流水：" + model.OrderNumber).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    EscPosCmd.DoubleHeightWidth,
                    ("桌号：" + model.TableNum).Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    ("下单时间：" + model.CreateTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312(),
                };

                if (!string.IsNullOrEmpty(model.Remark))
                {
                    buffer.Add(EscPosCmd.NewLines(1));
                    buffer.Add(EscPosCmd.DoubleHeightWidth);
                    buffer.Add(("整单备注：" + model.Remark).Utf8ToGb2312());
                    buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                }

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add((paperWidth == 80
                        ? "------------------------------------------------"
                        : "-------------------------------")
                    .Utf8ToGb2312());

                //菜品类型
                var commodityLen = paperWidth == 80
                    ? (int)Math.Floor(28.8d)
                    : (int)Math.Floor(19.2d);
                // Flooring gives columns of 28/7/12 for width 80 and 19/4/8 otherwise, totalling
                // 47 and 31 characters. These widths serve both the commodity rows and the
                // set-meal rows.
                var goodsLen = paperWidth == 80
                    ? (int)Math.Floor(7.2d)
                    : (int)Math.Floor(4.8D);
                var totalLen = paperWidth == 80
                    ? (int)Math.Floor(12d)
                    : (int)Math.Floor(8D);

                // A null type list skips this section, so the set meals or totals come straight
                // after the header.
                if (model.ReceiptCommodityTypes != null)
                {
                    foreach (ReceiptCommodityTypesItem val in model.ReceiptCommodityTypes)
                    {
                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add(EscPosCmd.AlignCenter);
                        buffer.Add(EscPosCmd.DoubleHeightWidth);
                        buffer.Add(("-" + val.CommodityTypeName + "-").Utf8ToGb2312());
                        buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                        buffer.Add(EscPosCmd.NewLines(1));

                        buffer.Add(EscPosCmd.AlignLeft);
                        buffer.Add(string.Format("{0}{1}{2}", "品名".FillRight(commodityLen, ' '),
                            "数量".FillRight(goodsLen, ' '),
                            "小计".FillLeft(totalLen, ' ')).Utf8ToGb2312());

                        // Each type's ReceiptCommodities must be non-null.
                        foreach (var item in val.ReceiptCommodities)
                        {
                            string itemName = item.Name;
                            // Uses the same bracket annotation as the order ticket. For example,
                            // "Rice" with GoodsCount 2 and GiveCount 1 becomes "Rice[点2/赠1]".
                            if (item.RefundCount > 0 || item.GiveCount > 0)
                            {
                                itemName = $"{itemName}[点{item.GoodsCount}/";
                                if (item.RefundCount > 0)
                                {
                                    itemName += $"退{item.RefundCount}/";
                                }

                                if (item.GiveCount > 0)
                                {
                                    itemName += $"赠{item.GiveCount}/";
                                }

                                itemName = itemName.TrimEnd('/') + "]";
                            }

                            // The quantity here is GoodsCount as given, without subtracting
                            // RefundCount.
                            string goodsCount = $"{item.GoodsCount}{item.UnitMeasurement}";
                            buffer.Add(EscPosCmd.NewLines(1));
                            // Name, quantity and subtotal share one row, unlike the order ticket,
                            // which puts the name on its own line.
                            buffer.Add(string.Format("{0}{1}{2}", itemName.FillRight(commodityLen, ' '),
                                goodsCount.FillRight(goodsLen, ' '),
                                item.TotalDiscountedPrice.ToString(CultureInfo.InvariantCulture).FillLeft(totalLen, ' '))
                                .Utf8ToGb2312());
                        }

                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add((paperWidth == 80
                                ? "------------------------------------------------"
                                : "-------------------------------")
                            .Utf8ToGb2312());
                    }
                }

                //套餐
                decimal mealsTotalPrice = 0;
                // A null or empty set-meal list skips the section, and mealsTotalPrice stays 0.
                var sets = model.SetMeals;
                if (sets != null && sets.Count != 0)
                {
                    buffer.Add(EscPosCmd.NewLines(1));
                    buffer.Add(EscPosCmd.AlignCenter);
                    buffer.Add(EscPosCmd.DoubleHeightWidth);
                    buffer.Add("-套餐-".Utf8ToGb2312());
                    buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                    buffer.Add(EscPosCmd.NewLines(1));

                    buffer.Add(EscPosCmd.AlignLeft);
                    buffer.Add(string.Format("{0}{1}{2}", "品名".FillRight(commodityLen, ' '),
                        "数量".FillRight(goodsLen, ' '),
                        "小计".FillLeft(totalLen, ' ')).Utf8ToGb2312());

                    foreach (var item in sets)
                    {
                        // This running sum is what the totals section adds to OriginalPrice and
                        // DiscountedPrice.
                        mealsTotalPrice += item.TotalPrice;
                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add(string.Format("{0}{1}{2}", ("[套]" + item.SetMealName).FillRight(commodityLen, ' '),
                            item.SetMealCount.ToString().FillRight(goodsLen, ' '),
                            item.TotalPrice.ToString(CultureInfo.InvariantCulture).FillLeft(totalLen, ' ')).Utf8ToGb2312());

                        //套餐子菜品
                        var setMealCommodities = item.SetMealCommodities;
                        if (setMealCommodities != null && setMealCommodities.Count > 0)
                        {
                            foreach (var setMealCommodity in setMealCommodities)
                            {
                                // A null SetMealAddNum counts as 0. The add-on tag takes
                                // precedence, so a sub-dish that is both added and replaced is
                                // shown as added.
                                var addNum = setMealCommodity.SetMealAddNum ?? 0;
                                // The add price is wrapped in brackets; a SetMealAddPrice of 5
                                // prints as "[5]".
                                var price = $"[{setMealCommodity.SetMealAddPrice}]";
                                if (addNum > 0)
                                {
                                    buffer.Add(EscPosCmd.NewLines(1));
                                    buffer.Add(string.Format("{0}{1}{2}",
                                        ("  [加]" + setMealCommodity.CommodityName).FillRight(commodityLen, ' '),
                                        setMealCommodity.GoodsCount.ToString().FillRight(goodsLen, ' '),
                                        price.FillLeft(totalLen, ' ')).Utf8ToGb2312());
                                }
                                else if (setMealCommodity.Replace)
                                {
                                    buffer.Add(EscPosCmd.NewLines(1));
                                    buffer.Add(string.Format("{0}{1}{2}",
                                        ("  [替]" + setMealCommodity.CommodityName).FillRight(commodityLen, ' '),
                                        setMealCommodity.GoodsCount.ToString().FillRight(goodsLen, ' '),
                                        price.FillLeft(totalLen, ' ')).Utf8ToGb2312());
                                }
                                else
                                {
                                    buffer.Add(EscPosCmd.NewLines(1));
                                    // A plain sub-dish prints its name indented by two spaces and
                                    // leaves the price column blank.
                                    buffer.Add(string.Format("{0}{1}{2}", ("  " + setMealCommodity.CommodityName).FillRight(commodityLen, ' '),
                                        setMealCommodity.GoodsCount.ToString().FillRight(goodsLen, ' '),
                                        ("").FillLeft(totalLen, ' ')).Utf8ToGb2312());
                                }
                            }
                        }

                        // A separator follows each set meal, after all of its sub-dishes.
                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add((paperWidth == 80
                                ? "------------------------------------------------"
                                : "-------------------------------")
                            .Utf8ToGb2312());
                    }
                }

                
                //金额
                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add(EscPosCmd.DoubleHeightWidth);
                // Worked example with OriginalPrice 100, DiscountedPrice 90 and set meals summing
                // to 30. The original price prints 130, the discount prints 10 (set meals
                // excluded), and both the after-discount and payable amounts print 120.
                buffer.Add(("订单原价：" + (model.OriginalPrice + mealsTotalPrice)).Utf8ToGb2312());
                buffer.Add(EscPosCmd.UnDoubleHeightWidth);

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add(EscPosCmd.DoubleHeightWidth);
                buffer.Add(("优惠：" + (model.OriginalPrice - model.DiscountedPrice)).Utf8ToGb2312());
                buffer.Add(EscPosCmd.UnDoubleHeightWidth);

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add(EscPosCmd.DoubleHeightWidth);
                buffer.Add(("优惠后：" + (model.DiscountedPrice + mealsTotalPrice)).Utf8ToGb2312());
                buffer.Add(EscPosCmd.UnDoubleHeightWidth);

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add(EscPosCmd.DoubleHeightWidth);
                // GivePrice is printed as it is and is not subtracted from the payable amount.
                buffer.Add(("账单赠送：" + model.GivePrice).Utf8ToGb2312());
                buffer.Add(EscPosCmd.UnDoubleHeightWidth);

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add(EscPosCmd.DoubleHeightWidth);
                buffer.Add(("应付款：" + (model.DiscountedPrice + mealsTotalPrice)).Utf8ToGb2312());
                buffer.Add(EscPosCmd.UnDoubleHeightWidth);

                buffer.Add(EscPosCmd.NewLines(1));
                buffer.Add((paperWidth == 80
                        ? "------------------------------------------------"
                        : "-------------------------------")
                    .Utf8ToGb2312());

                buffer.Add(EscPosCmd.NewLines(1));
                // The store name is repeated in the footer.
                buffer.Add(("店铺：" + storeName).Utf8ToGb2312());

                buffer.Add(EscPosCmd.NewLines(1));
                // The print time is the local time at generation.
                buffer.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());
                // Feeds paperLine blank lines after the print time, then cuts the paper.
                buffer.Add(EscPosCmd.NewLines(paperLine));
                buffer.Add(EscPosCmd.CutPaper);

                // Joins this copy's chunks and appends them to the result.
                bufferList.AddRange(EscPosCmd.ComposeCommandSequence(buffer));
            }

            // With space fixed at 1, this is a single command sequence.
            return bufferList.ToArray();
        }
    }
}
