/*
 * Builds the ESC/POS byte stream for an order's consumption-detail receipt from a
 * MallPayOrderReceiptVo. GenerateCmd reads the paper width and feed-line count from the device's
 * JSON Properties. It then appends printer commands and Utf8ToGb2312-encoded text chunks to one
 * list in print order: header, order info, commodities grouped by type, set meals, money totals
 * and footer. EscPosCmd.ComposeCommandSequence merges that list at the end. The set-meal section
 * keeps a running total that the totals section adds to the model's prices, so set meals must be
 * processed before the totals are printed.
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
    /// <summary>
    /// Holds no fields, so all state lives inside GenerateCmd and one instance can serve any number
    /// of calls.
    /// </summary>
    public class DetailTicket : IDetailTicket
    {
        /// <param name="serialNumber">流水号</param>
        public byte[] GenerateCmd(MallPayOrderReceiptVo model, string storeName, long serialNumber,
            DeviceDto deviceDto)
        {
            // Properties is deserialized into PrinterHandWareArgs. A PaperWidth of exactly 80
            // selects the wide layout, and any other value selects the narrow one everywhere
            // below.
            var args = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var feedLine = args.PaperLine;
            var paperType = args.PaperWidth;

            var bytesValues = new List<byte>();
            // The loop body runs exactly once, so the result holds a single copy of the receipt.
            for (int count = 0; count < 1; count++)
            {
                // Init comes first to reset the printer. Only the store name is switched to double
                // size, and the size is turned back off before the centered title.
                var cmdAry = new List<byte[]>
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,
                    storeName.Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    EscPosCmd.AlignCenter,
                    "消费明细单".Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    EscPosCmd.AlignLeft,
                };

                // Dividers use the longer dash string when PaperWidth is 80 and the shorter one
                // otherwise; every divider below repeats this choice.
                cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(("流水号：" + serialNumber).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(("订单号：" + model.OrderNumber).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("桌号：" + model.TableNum).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                cmdAry.Add(EscPosCmd.NewLines(1));
                // CreateTime is converted with ToDateTime, shifted forward 8 hours, and printed in
                // the current culture's default DateTime format.
                cmdAry.Add(("下单时间：" + model.CreateTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312());
                // The whole-order remark is printed in double size only when Remark is neither
                // null nor empty.
                if (!string.IsNullOrEmpty(model.Remark))
                {
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                    cmdAry.Add(("整单备注：" + model.Remark).Utf8ToGb2312());
                    cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                }
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());

                // Column widths for the item tables. With width 80: name floor(28.8)=28, quantity
                // floor(7.04)=7, subtotal 12. Otherwise: 19, 4 and 8. The header rows and all item
                // rows are padded to these widths.
                int nameLength = (int)Math.Floor(paperType == 80 ? 32 * 0.9 : 24 * 0.8);//产品名称长度
                int numLength = (int)Math.Floor(paperType == 80 ? 32 * 0.22 : 24 * 0.2);//购买数量
                int subTotalLength = (int)Math.Floor(paperType == 80 ? 32 * 0.375 : 32 * 0.25);//小计

                if (model.ReceiptCommodityTypes != null)
                {
                    foreach (var item in model.ReceiptCommodityTypes)
                    {
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add(EscPosCmd.AlignCenter);
                        cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                        // Each commodity type gets a centered, double-size heading framed by
                        // dashes, followed by its own column header row.
                        cmdAry.Add(("-" + item.CommodityTypeName + "-").Utf8ToGb2312());
                        cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add(EscPosCmd.AlignLeft);
                        cmdAry.Add(("品名".FillRight(nameLength, ' ') + "数量".FillRight(numLength, ' ') + "小计".FillLeft(subTotalLength, ' ')).Utf8ToGb2312());

                        foreach (var commodity in item.ReceiptCommodities)
                        {
                            cmdAry.Add(EscPosCmd.NewLines(1));
                            var commodityName = commodity.Name;

                            // When anything was refunded or given, a bracketed tally is appended
                            // to the name. For example, GoodsCount 3, RefundCount 1, GiveCount 0
                            // builds "Name[点3/退1/", and TrimEnd('/') turns it into "Name[点3/退1]".
                            if (commodity.RefundCount > 0 || commodity.GiveCount > 0)
                            {
                                commodityName = commodityName + $"[点{commodity.GoodsCount}/";
                                if (commodity.RefundCount > 0)
                                {
                                    commodityName = commodityName + $"退{commodity.RefundCount}/";
                                }
                                if (commodity.GiveCount > 0)
                                {
                                    commodityName = commodityName + $"赠{commodity.GiveCount}/";
                                }
                                commodityName = commodityName.TrimEnd('/') + "]";
                            }

                            // The printed quantity is ordered minus refunded, followed by the
                            // unit; 3 ordered and 1 refunded gives "2" plus UnitMeasurement. Given
                            // items are not subtracted.
                            var num = $"{commodity.GoodsCount - commodity.RefundCount}{commodity.UnitMeasurement}";

                            cmdAry.Add(EscPosCmd.NewLines(1));
                            // The subtotal is formatted with the invariant culture, so its text
                            // does not depend on the machine's regional settings.
                            cmdAry.Add((commodityName.FillRight(nameLength, ' ') + num.FillRight(numLength, ' ') + commodity.TotalDiscountedPrice.ToString(CultureInfo.InvariantCulture).FillLeft(subTotalLength, ' ')).Utf8ToGb2312());
                        }
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                    }
                }

                // Sums every set meal's TotalPrice. It stays 0 when there are no set meals, and
                // the totals section adds it to OriginalPrice and DiscountedPrice.
                decimal totalPrice = 0m;
                if (model.SetMeals != null && model.SetMeals.Count > 0)
                {
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(EscPosCmd.AlignCenter);
                    cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                    cmdAry.Add(("-套餐-").Utf8ToGb2312());
                    cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(EscPosCmd.AlignLeft);
                    cmdAry.Add(("品名".FillRight(nameLength, ' ') + "数量".FillRight(numLength, ' ') + "小计".FillLeft(subTotalLength, ' ')).Utf8ToGb2312());

                    foreach (var setMeal in model.SetMeals)
                    {
                        totalPrice += setMeal.TotalPrice;
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        // The set-meal row shows the name prefixed with [套], the meal count and
                        // the meal's total price; its components follow, indented by two spaces.
                        cmdAry.Add((("[套]" + setMeal.SetMealName).FillRight(nameLength, ' ') + setMeal.SetMealCount.ToString().FillRight(numLength, ' ') + setMeal.TotalPrice.ToString(CultureInfo.InvariantCulture).FillLeft(subTotalLength, ' '))
                                .Utf8ToGb2312());

                        if (setMeal.SetMealCommodities != null && setMeal.SetMealCommodities.Count > 0)
                        {
                            foreach (var setmealCommodity in setMeal.SetMealCommodities)
                            {
                                // A null SetMealAddNum counts as 0. Add-ons (addNum > 0) are
                                // tagged [加] and take precedence over replacements tagged [替].
                                // Both show SetMealAddPrice in brackets in the subtotal column,
                                // while plain components leave that column blank.
                                var addNum = setmealCommodity.SetMealAddNum ?? 0;
                                var price = $"[{setmealCommodity.SetMealAddPrice}]";
                                if (addNum > 0)
                                {
                                    cmdAry.Add(EscPosCmd.NewLines(1));
                                    cmdAry.Add((("  [加]" + setmealCommodity.CommodityName).FillRight(nameLength, ' ') + setmealCommodity.GoodsCount.ToString().FillRight(numLength, ' ') + price.FillLeft(subTotalLength, ' '))
                                            .Utf8ToGb2312());
                                }
                                else if (setmealCommodity.Replace)
                                {
                                    cmdAry.Add(EscPosCmd.NewLines(1));
                                    cmdAry.Add((("  [替]" + setmealCommodity.CommodityName).FillRight(nameLength, ' ') + setmealCommodity.GoodsCount.ToString().FillRight(numLength, ' ') + price.FillLeft(subTotalLength, ' '))
                                            .Utf8ToGb2312());
                                }
                                else
                                {
                                    cmdAry.Add(EscPosCmd.NewLines(1));
                                    cmdAry.Add((("  " + setmealCommodity.CommodityName).FillRight(nameLength, ' ') + setmealCommodity.GoodsCount.ToString().FillRight(numLength, ' ') + "".FillLeft(subTotalLength, ' '))
                                            .Utf8ToGb2312());
                                }
                            }
                        }

                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());

                    }
                }

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                // The original price and both payable lines include the set-meal total, but the
                // discount line is OriginalPrice minus DiscountedPrice only. Example:
                // OriginalPrice 100, DiscountedPrice 90 and set meals worth 20 print original 120,
                // discount 10, after-discount 110 and amount due 110. GivePrice and PayMoney are
                // printed unchanged.
                cmdAry.Add(("订单原价：" + (model.OriginalPrice + totalPrice).ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("优惠：" + (model.OriginalPrice - model.DiscountedPrice).ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("优惠后：" + (model.DiscountedPrice + totalPrice).ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("账单赠送：" + model.GivePrice.ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("应付款：" + (model.DiscountedPrice + totalPrice).ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                cmdAry.Add(("已付款：" + model.PayMoney.ToString()).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);


                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add((("店铺：" + storeName)).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                // The footer time is the local clock when the bytes are generated, not the order
                // time.
                cmdAry.Add((("时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))).Utf8ToGb2312());
                // Feeds the number of lines set by the device's PaperLine before the cut command.
                cmdAry.Add(EscPosCmd.NewLines(feedLine));
                cmdAry.Add(EscPosCmd.CutPaper);

                // Concatenates all chunks in list order, so the list order is the print order.
                var byteAry = EscPosCmd.ComposeCommandSequence(cmdAry);
                bytesValues.AddRange(byteAry);
            }

            return bytesValues.ToArray();
        }
    }
}
