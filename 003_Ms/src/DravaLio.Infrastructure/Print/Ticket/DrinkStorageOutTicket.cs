/*
 * Builds the ESC/POS byte stream for a wine-retrieval slip from a DrinkStorageReceiptVo.
 * GenerateCmd reads the paper width and feed count from the device's JSON Properties. It appends
 * commands and Utf8ToGb2312-encoded text to a list in print order, and
 * EscPosCmd.ComposeCommandSequence merges them. Unlike DrinkStorageOutFeiECloudTicket, it groups
 * items by CardNum, each group with its own header row and divider, and it ends with a paper cut.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Print.Device;
using Abp.Extensions;

namespace DravaLio.Infrastructure.Print.Ticket
{
    public class DrinkStorageOutTicket : IDrinkStorageOutTicket
    {
        public byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            var args = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var feedLine = args.PaperLine;
            var paperType = args.PaperWidth;

            var bytesValues = new List<byte>();
            // The loop body runs exactly once, so one copy of the slip is produced.
            for (int count = 0; count < 1; count++)
            {
                // Only the store name is double size. The title stays centered because AlignLeft
                // is not sent until after the first divider.
                var cmdAry = new List<byte[]>
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,
                    storeName.Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    "取酒单".Utf8ToGb2312(),
                };

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.AlignLeft);
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(("流水号：" + serialNumber).Utf8ToGb2312());


                // Column widths: name 24, count 12, unit 12 when PaperWidth is 80; otherwise 16, 8
                // and 8.
                var nameLength = (int)Math.Floor(paperType == 80 ? 24 * 1.0 : 16 * 1.0);//产品名称长度

                var numLength = (int)Math.Floor(paperType == 80 ? 32 * 0.375 : 32 * 0.25);//购买数量
                var subTotalLength = (int)Math.Floor(paperType == 80 ? 32 * 0.375 : 32 * 0.25);//小计

                cmdAry.Add(EscPosCmd.NewLines(1));
                // Time is shifted forward 8 hours and printed in the current culture's default
                // DateTime format.
                var time = model.Time.ToDateTime().AddHours(8);
                cmdAry.Add(("取酒时间：" + time).Utf8ToGb2312());
                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(("经办人：" + model.CreateUserName).Utf8ToGb2312());

                // The pickup person, table number and phone are each printed only when non-empty,
                // with the table number in double size.
                if (!string.IsNullOrEmpty(model.Name))
                {
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(("取酒人：" + model.Name).Utf8ToGb2312());
                }
                if (!string.IsNullOrEmpty(model.TableNum))
                {
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                    cmdAry.Add(("桌号：" + model.TableNum).Utf8ToGb2312());
                    cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                }
                if (!string.IsNullOrEmpty(model.Phone))
                {
                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(("电话：" + model.Phone).Utf8ToGb2312());
                }

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());

                // Groups keep the order in which each CardNum first appears, and items keep their
                // original order within a group; for example, cards A, B, A yield group A with two
                // items, then group B. A group whose key is null or empty gets no card-number
                // heading but still gets its column header row and closing divider.
                foreach (var item in model.List.GroupBy(m => m.CardNum))
                {
                    if (!string.IsNullOrEmpty(item.Key))
                    {
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                        cmdAry.Add(("酒卡号：" + item.Key).Utf8ToGb2312());
                        cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                    }

                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add(EscPosCmd.AlignLeft);
                    cmdAry.Add(("酒水名称".FillRight(nameLength, ' ') + "取出".FillRight(numLength, ' ') + "单位".FillLeft(subTotalLength, ' ')).Utf8ToGb2312());
                    
                    // Each item prints its name double size on its own line, then a line with a
                    // blank name column holding Count and Unit.
                    foreach (var carditem in item.ToList())
                    {
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add(EscPosCmd.DoubleHeightWidth);
                        cmdAry.Add(carditem.CommodityName.Utf8ToGb2312());
                        cmdAry.Add(EscPosCmd.UnDoubleHeightWidth);
                        cmdAry.Add(EscPosCmd.NewLines(1));
                        cmdAry.Add((string.Empty.FillRight(nameLength, ' ') + carditem.Count.ToString().FillRight(numLength, ' ') + carditem.Unit.ToString(CultureInfo.InvariantCulture).FillLeft(subTotalLength, ' ')).Utf8ToGb2312());
                    }

                    cmdAry.Add(EscPosCmd.NewLines(1));
                    cmdAry.Add((paperType == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                }

                cmdAry.Add(EscPosCmd.NewLines(1));
                cmdAry.Add(("店铺：" + storeName).Utf8ToGb2312());

                cmdAry.Add(EscPosCmd.NewLines(1));
                // The print time is the local clock when the bytes are generated.
                cmdAry.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());

                // Feeds PaperLine lines, then CutPaper ends the slip.
                cmdAry.Add(EscPosCmd.NewLines(feedLine));
                cmdAry.Add(EscPosCmd.CutPaper);

                // Concatenates all chunks in list order into the bytes that are returned.
                var byteAry = EscPosCmd.ComposeCommandSequence(cmdAry);
                bytesValues.AddRange(byteAry);
            }

            return bytesValues.ToArray();

        }
    }
}
