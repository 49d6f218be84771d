/*
 * Builds the printer command bytes for an order ticket (printType 0) or a bill ticket (any other
 * value) from a receipt model and the device's settings. GenerateCmd reads the paper width and
 * feed count, then takes one of two paths. If the device prints separately and printType is 0, it
 * prints one cut ticket per commodity. Otherwise it prints all commodity types on a single ticket.
 * Each ticket is a list of byte chunks: BuildTop adds the header, the body adds headings and rows,
 * and BuildBottom adds the print time, paper feed and cut. EscPosCmd.ComposeCommandSequence then
 * joins the chunks, and every ticket's bytes are appended to one result.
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
    using Newtonsoft.Json;

    /// <summary>
    /// Has no fields, so each GenerateCmd call depends only on its arguments, plus the current time
    /// printed by BuildBottom.
    /// </summary>
    public class PlaceTicket : IPlaceTicket
    {
        /// <summary>
        /// 创建打印小票指令
        /// </summary>
        /// <param name="model">打印Vo</param>
        /// <param name="storeName">店铺名称</param>
        /// <param name="serialNumber">序号</param>
        /// <param name="printType">0：下单小票 1：账单小票</param>
        /// <param name="deviceDto">打印设备实体</param>
        /// <returns>指令的字节数组值</returns>
        public byte[] GenerateCmd(MallPayOrderPlaceOrderReceiptVo model, string storeName, long serialNumber,
            DeviceDto deviceDto, int printType)
        {
            // The device's Properties are read through ToJson<PrinterHandWareArgs>. A paper width
            // of exactly 80 picks the wide layout, and any other value falls back to the narrow
            // one.
            var prop = deviceDto.Properties
                .ToJson<PrinterHandWareArgs>();

            var paperLine = prop.PaperLine;
            // With width 80 the bill columns are 24/12/12 and the order columns are 36/12, both
            // totalling 48. Any other width gives 16/8/8 and 24/8, both totalling 32. Math.Floor
            // on these whole constants leaves them unchanged.
            var paperWidth = prop.PaperWidth;
            // Collects the finished bytes of every ticket. In split mode, several complete
            // tickets, each with its own cut, are appended here in order.
            List<byte> bufferList = new List<byte>();

            // 商品列宽
            var commodityLen = paperWidth == 80
                ? (int)Math.Floor(24d)
                : (int)Math.Floor(16d);
            // 数量列宽
            var goodsLen = paperWidth == 80
                ? (int)Math.Floor(12d)
                : (int)Math.Floor(8d);
            // 金额列宽
            var totalLen = paperWidth == 80
                ? (int)Math.Floor(12d)
                : (int)Math.Floor(8d);
            // 下单不普通 商品列宽
            var commodityDownLen = paperWidth == 80
                ? (int)Math.Floor(36d)
                : (int)Math.Floor(24d);
            // 下单不普通 数量列宽
            var goodsDownLen = paperWidth == 80
                ? (int)Math.Floor(12d)
                : (int)Math.Floor(8d);

            //分批打印逻辑，逐个打印菜品类型
            if (deviceDto.IsAlonePrint == true && printType == 0)
            {
                // The JSON round trip gives an independent copy that keeps header fields such as
                // OrderNumber, TableNum and Remark. Clearing the copy's type list leaves
                // model.ReceiptCommodityTypes intact for the loop below, which reads from it.
                MallPayOrderPlaceOrderReceiptVo newModel =
                    JsonConvert.DeserializeObject<MallPayOrderPlaceOrderReceiptVo>(JsonConvert.SerializeObject(model));
                newModel.ReceiptCommodityTypes?.Clear();
                if (newModel.ReceiptCommodityTypes == null)
                {
                    // Makes sure the copy's list is non-null so the Add calls below can run.
                    newModel.ReceiptCommodityTypes = new List<ReceiptCommodityTypesItem>();
                }
                
                // Turns each commodity into its own type entry. For example, a type holding dishes
                // A and B yields two entries with the same type name, each holding one dish. A
                // null type list yields no entries. Each type's ReceiptCommodities must be
                // non-null.
                foreach (var reccoddity in model.ReceiptCommodityTypes ?? new List<ReceiptCommodityTypesItem>())
                {
                    foreach (var item in reccoddity.ReceiptCommodities)
                    {
                        // Copies the type's own fields, such as CommodityTypeName, and empties the
                        // copy's commodity list so it can hold exactly one dish.
                        ReceiptCommodityTypesItem receiptCommodityTypesItem 
                            = JsonConvert.DeserializeObject<ReceiptCommodityTypesItem>(JsonConvert.SerializeObject(reccoddity));
                        receiptCommodityTypesItem.ReceiptCommodities?.Clear();
                        ReceiptCommoditiesItem receiptCommoditiesItem =
                            JsonConvert.DeserializeObject<ReceiptCommoditiesItem>(JsonConvert.SerializeObject(item));
                        if (receiptCommodityTypesItem.ReceiptCommodities == null)
                        {
                            // Supplies a list when the copied type has none, so the single dish
                            // can still be added.
                            receiptCommodityTypesItem.ReceiptCommodities =
                                new Castle.Components.DictionaryAdapter.EditableList<ReceiptCommoditiesItem>();
                        }

                        receiptCommodityTypesItem.ReceiptCommodities.Add(receiptCommoditiesItem);
                        newModel.ReceiptCommodityTypes.Add(receiptCommodityTypesItem);
                    }
                }

                // From here on, model refers to the split copy, with one dish per type entry.
                model = newModel;
                if (model.ReceiptCommodityTypes == null)
                {
                    return bufferList.ToArray();
                }

                // Every entry becomes a full ticket with its own header, heading and cut. A type
                // with three dishes therefore prints three tickets. With no entries, nothing is
                // appended and an empty array is returned.
                foreach (ReceiptCommodityTypesItem val in model.ReceiptCommodityTypes)
                {
                    // A fresh header list is built for each ticket, so chunks from one ticket
                    // never carry over into the next.
                    List<byte[]> buffer = BuildTop(model, storeName, serialNumber, printType, paperWidth);
                    buffer.Add(EscPosCmd.NewLines(1));
                    buffer.Add(EscPosCmd.AlignCenter);
                    buffer.Add(EscPosCmd.DoubleHeightWidth);
                    buffer.Add(("-" + val.CommodityTypeName + "-").Utf8ToGb2312());
                    buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                    buffer.Add(EscPosCmd.NewLines(1));

                    buffer.Add(EscPosCmd.AlignLeft);
                    // The order layout (printType 0) shows only name and quantity. Any other
                    // printType adds a right-hand subtotal column.
                    buffer.Add(printType == 0
                        ? string.Format("{0}{1}", "品名".FillRight(commodityDownLen, ' '),
                            "数量".FillRight(goodsDownLen, ' ')).Utf8ToGb2312()
                        : string.Format("{0}{1}{2}", "品名".FillRight(commodityLen, ' '),
                            "数量".FillRight(goodsLen, ' '),
                            "小计".FillLeft(totalLen, ' ')).Utf8ToGb2312());

                    foreach (var item in val.ReceiptCommodities)
                    {
                        var name = item.Name;
                        // Refunds or gifts are annotated in brackets. For example, Tea with
                        // GoodsCount 3, RefundCount 1 and GiveCount 0 becomes "Tea[点3/退1/".
                        // TrimEnd then removes the trailing slash, giving "Tea[点3/退1]".
                        if (item.RefundCount > 0 || item.GiveCount > 0)
                        {
                            name = $"{name}[点{item.GoodsCount}/";
                            if (item.RefundCount > 0)
                            {
                                name += $"退{item.RefundCount}/";
                            }

                            if (item.GiveCount > 0)
                            {
                                name += $"赠{item.GiveCount}/";
                            }

                            name = name.TrimEnd('/') + "]";
                        }

                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add(EscPosCmd.DoubleHeightWidth);
                        // The name goes on its own double-size line. The quantity goes on the next
                        // line, under the quantity column.
                        buffer.Add(name.Utf8ToGb2312());
                        buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                        buffer.Add(EscPosCmd.NewLines(1));

                        // The printed quantity is net of refunds. With GoodsCount 3 and
                        // RefundCount 1 it prints 2 followed by UnitMeasurement.
                        var count = $"{item.GoodsCount - item.RefundCount}{item.UnitMeasurement}";
                        // The first column is left blank, so the quantity, and the subtotal on
                        // bills, line up under the header row.
                        buffer.Add(printType == 0
                            ? string.Format("{0}{1}", string.Empty.FillRight(commodityDownLen, ' '),
                                count.FillRight(goodsDownLen, ' ')).Utf8ToGb2312()
                            : string.Format("{0}{1}{2}", string.Empty.FillRight(commodityLen, ' '),
                                count.FillRight(goodsLen, ' '),
                                item.TotalDiscountedPrice.ToString(CultureInfo.InvariantCulture)
                                    .FillLeft(totalLen, ' ')).Utf8ToGb2312());
                    }

                    // Each split ticket gets its own print time, feed and cut.
                    BuildBottom(buffer, paperLine);
                    // Joins this ticket's chunks and appends them after any earlier tickets.
                    bufferList.AddRange(EscPosCmd.ComposeCommandSequence(buffer));
                }
            }
            else
            {
                // Single-ticket path: one header, every type in turn, then one bottom.
                List<byte[]> buffer = BuildTop(model, storeName, serialNumber, printType, paperWidth);
                //普通打印
                if (model.ReceiptCommodityTypes != null)
                {
                    // Iterates over a snapshot array of the type list.
                    foreach (ReceiptCommodityTypesItem val in model.ReceiptCommodityTypes.ToArray())
                    {
                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add(EscPosCmd.AlignCenter);
                        buffer.Add(EscPosCmd.DoubleHeightWidth);
                        buffer.Add(("-" + val.CommodityTypeName + "-").Utf8ToGb2312());
                        buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                        buffer.Add(EscPosCmd.NewLines(1));

                        buffer.Add(EscPosCmd.AlignLeft);
                        buffer.Add(printType == 0
                            ? string.Format("{0}{1}", "品名".FillRight(commodityDownLen, ' '),
                                "数量".FillRight(goodsDownLen, ' ')).Utf8ToGb2312()
                            : string.Format("{0}{1}{2}", "品名".FillRight(commodityLen, ' '),
                                "数量".FillRight(goodsLen, ' '),
                                "小计".FillLeft(totalLen, ' ')).Utf8ToGb2312());

                        foreach (var item in val.ReceiptCommodities)
                        {
                            var name = item.Name;
                            if (item.RefundCount > 0 || item.GiveCount > 0)
                            {
                                name = $"{name}[点{item.GoodsCount}/";
                                if (item.RefundCount > 0)
                                {
                                    name += $"退{item.RefundCount}/";
                                }

                                if (item.GiveCount > 0)
                                {
                                    name += $"赠{item.GiveCount}/";
                                }

                                name = name.TrimEnd('/') + "]";
                            }

                            buffer.Add(EscPosCmd.NewLines(1));
                            buffer.Add(EscPosCmd.DoubleHeightWidth);
                            buffer.Add(name.Utf8ToGb2312());
                            buffer.Add(EscPosCmd.UnDoubleHeightWidth);
                            buffer.Add(EscPosCmd.NewLines(1));

                            var count = $"{item.GoodsCount - item.RefundCount}{item.UnitMeasurement}";
                            buffer.Add(printType == 0
                                ? string.Format("{0}{1}", string.Empty.FillRight(commodityDownLen, ' '),
                                    count.FillRight(goodsDownLen, ' ')).Utf8ToGb2312()
                                : string.Format("{0}{1}{2}", string.Empty.FillRight(commodityLen, ' '),
                                    count.FillRight(goodsLen, ' '),
                                    item.TotalDiscountedPrice.ToString(CultureInfo.InvariantCulture)
                                        .FillLeft(totalLen, ' ')).Utf8ToGb2312());
                        }

                        // A separator sized to the paper width closes each type. This separator
                        // appears only in the single-ticket path; split tickets go straight to
                        // BuildBottom.
                        buffer.Add(EscPosCmd.NewLines(1));
                        buffer.Add((paperWidth == 80
                                ? "------------------------------------------------"
                                : "-------------------------------")
                            .Utf8ToGb2312());
                    }
                }

                // One bottom and one cut end the whole ticket, even when the type list is null and
                // only the header was written.
                BuildBottom(buffer, paperLine);
                bufferList.AddRange(EscPosCmd.ComposeCommandSequence(buffer));
            }

            // The result concatenates one or more complete command sequences.
            return bufferList.ToArray();
        }

        /// <summary>
        /// 构建底部
        /// </summary>
        /// <param name="arrayList">打印的行对象</param>
        /// <param name="paperLine">走纸行数</param>
        private static void BuildBottom(ICollection<byte[]> arrayList, int paperLine)
        {
            // Ends the last body line before the print time is written.
            arrayList.Add(EscPosCmd.NewLines(1));

            // The print time is the local time at the moment the command is generated, not the
            // order time.
            arrayList.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());
            // Feeds paperLine blank lines after the print time; the cut command follows.
            arrayList.Add(EscPosCmd.NewLines(paperLine));
            arrayList.Add(EscPosCmd.CutPaper);
        }

        /// <summary>
        /// 构建头部
        /// </summary>
        /// <param name="model">模型</param>
        /// <param name="storeName">店铺名称</param>
        /// <param name="serialNumber">流水号</param>
        /// <param name="printType">打印类型 0:下单 1:账单</param>
        /// <param name="paperWidth">纸张宽度  80或58</param>
        /// <returns>打印的行对象</returns>
        private static List<byte[]> BuildTop(MallPayOrderPlaceOrderReceiptVo model, string storeName,
            long serialNumber, int printType, int paperWidth)
        {
            // Every ticket starts with EscPosCmd.Init, followed by the store name centred at
            // double size.
            List<byte[]> buffer = new List<byte[]>
            {
                EscPosCmd.Init,
                EscPosCmd.AlignCenter,
                EscPosCmd.DoubleHeightWidth,
                storeName.Utf8ToGb2312(),
                EscPosCmd.UnDoubleHeightWidth,
                EscPosCmd.NewLines(1),
            };

            // The title and serial number depend only on printType: 0 gives the order label, and
            // any other value gives the bill label.
            buffer.Add((printType == 0
                ? $"落单#{serialNumber}"
                : $"点菜单#{serialNumber}").Utf8ToGb2312());
            buffer.Add(EscPosCmd.NewLines(1));

            buffer.Add(EscPosCmd.AlignLeft);
            buffer.Add(("订单号：" + model.OrderNumber).Utf8ToGb2312());
            buffer.Add(EscPosCmd.NewLines(1));
            buffer.Add(EscPosCmd.DoubleHeightWidth);
            buffer.Add(("桌号：" + model.TableNum).Utf8ToGb2312());
            buffer.Add(EscPosCmd.UnDoubleHeightWidth);
            buffer.Add(EscPosCmd.NewLines(1));
            // CreateTime is converted with ToDateTime, moved forward eight hours and formatted
            // with the current culture's default format.
            buffer.Add(("下单时间：" + model.CreateTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312());
            // The whole-order remark is printed only when it is non-empty, so an empty remark adds
            // no blank line.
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

            // Returns an open list; callers append the body and then pass it to BuildBottom.
            return buffer;
        }
    }
}
