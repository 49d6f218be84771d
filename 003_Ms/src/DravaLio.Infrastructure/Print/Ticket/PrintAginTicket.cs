/*
 * Builds the bytes for a reprinted order receipt. GenerateCmd reads paper width and feed lines
 * from the device properties, then lists ESC/POS pieces in print order. The ticket shows the
 * serial and order numbers, the table number in double size and the order time. Each commodity
 * type gets a centered heading, a column header and one entry per commodity with its net count. It
 * ends with the print time, the reprint count, paper feed and a cut, and ComposeCommandSequence
 * joins everything.
 */
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Print.Device;
using Abp.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DravaLio.Infrastructure.Print.Ticket
{
    public class PrintAginTicket : IPrintAginTicket
    {
        public byte[] GenerateCmd(PrintAginReceiptVo model,string storeName,long serialNumber ,DeviceDto deviceDto)
        {
            var printerHandWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            int lineNumber = printerHandWareArgs.PaperLine;
            int paperWidth = printerHandWareArgs.PaperWidth;
            List<byte> bytes = new List<byte>();
            // The body runs exactly once, so the result is a single copy of the ticket.
            for (int i = 0; i < 1; i++)
            {
                List<byte[]> cmdContent = new List<byte[]>
                {
                    EscPosCmd.Init,
                    EscPosCmd.NewLines(1),
                    ("流水号：" + serialNumber.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("订单号：" + model.OrderNumber).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                };

                cmdContent.Add(EscPosCmd.DoubleHeightWidth);
                cmdContent.Add(("桌号：" + model.TableNum).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.UnDoubleHeightWidth);
                cmdContent.Add(EscPosCmd.NewLines(1));
                // CreateTime is converted by ToDateTime and moved forward eight hours before
                // formatting, while the print time further down uses DateTime.Now unchanged.
                cmdContent.Add(("下单时间：" + model.CreateTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                // Only a width of exactly 80 selects the long rule; any other width, such as 58 or
                // 0, gets the short one.
                cmdContent.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());


                foreach (var item in model.ReceiptCommodityTypes)
                {
                    //打印商品类别名称
                    cmdContent.Add(EscPosCmd.AlignCenter);
                    cmdContent.Add(EscPosCmd.DoubleHeightWidth);
                    cmdContent.Add(("-" + item.CommodityTypeName + "-").Utf8ToGb2312());
                    cmdContent.Add(EscPosCmd.UnDoubleHeightWidth);
                    cmdContent.Add(EscPosCmd.NewLines(1));
                    //打印类别头
                    cmdContent.Add(EscPosCmd.AlignLeft); 
                    // Column widths passed to FillRight: for width 80, nameLength = floor(6*4*1.5)
                    // = 36 and numLength = floor(6*2*1.0) = 12; otherwise they are floor(6*2*2.0)
                    // = 24 and floor(4*4*0.5) = 8.
                    int nameLength = paperWidth == 80 ? (int)Math.Floor(6 * 4 * 1.5) : (int)Math.Floor(6 * 2 * 2.0);
                    int numLength = paperWidth == 80 ? (int)Math.Floor(6 * 2 * 1.0) : (int)Math.Floor(4 * 4 * 0.5);
                    cmdContent.Add((("品名".FillRight(nameLength) + "数量".FillRight(numLength))).Utf8ToGb2312());
                    foreach (var commodity in item.ReceiptCommodities)
                    {
                        cmdContent.Add(EscPosCmd.NewLines(1));
                        cmdContent.Add(EscPosCmd.DoubleHeightWidth);
                        cmdContent.Add(commodity.Name.Utf8ToGb2312());
                        cmdContent.Add(EscPosCmd.UnDoubleHeightWidth);
                        cmdContent.Add(EscPosCmd.NewLines(1));
                        // Net quantity after refunds followed by the unit, e.g. GoodsCount 3 and
                        // RefundCount 1 with unit "cup" give "2cup".
                        string count = $"{commodity.GoodsCount-commodity.RefundCount}{commodity.UnitMeasurement}";
                        // An empty string padded to nameLength pushes the count into the quantity
                        // column under the 数量 heading.
                        cmdContent.Add(((string.Empty).FillRight(nameLength) + count.FillRight(numLength)).Utf8ToGb2312()); 
                    }

                    cmdContent.Add(EscPosCmd.NewLines(1));
                    cmdContent.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                }


                cmdContent.Add(EscPosCmd.NewLines(1));
                cmdContent.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                cmdContent.Add(($"[第{model.AgainPrintNum}次打印]").Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(lineNumber));
                cmdContent.Add(EscPosCmd.CutPaper);

                var cmd = EscPosCmd.ComposeCommandSequence(cmdContent);
                bytes.AddRange(cmd);
            }
            return bytes.ToArray();
        }
    }
}
