/*
 * Builds the same drink-storage deposit receipt as byte commands instead of tagged text. Each text
 * piece is converted with Utf8ToGb2312 and queued in bytesCmdTemp between EscPosCmd control
 * sequences. ComposeCommandSequence then joins the list into the returned bytes. Line breaks are
 * queued before each line rather than after it, and the layout widths depend on PaperWidth from
 * the device Properties.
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
    public class DrinkStorageSaveTicket : IDrinkStorageSaveTicket
    {
        public byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            var handWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var paperLine = handWareArgs.PaperLine;
            var paperWidth = handWareArgs.PaperWidth;
            var retvals = new List<byte>();
            // The loop runs exactly once, so the result is a single copy of the receipt; a higher
            // bound would append further full copies, each starting with Init and ending with a
            // cut.
            for (var j = 0; j < 1; j++)
            {
                // Init comes first, before the centered, double-size store name;
                // UnDoubleHeightWidth follows at once so the larger size does not carry into the
                // title line.
                var bytesCmdTemp = new List<byte[]>()
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,

                    storeName.Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    "存酒单".Utf8ToGb2312()
                };

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth==80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());


                // Alignment stays centered until here, so the first divider is still centered and
                // the detail lines below are left-aligned.
                bytesCmdTemp.Add(EscPosCmd.AlignLeft);
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("流水号：" + serialNumber).Utf8ToGb2312());

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                // Both dates are shifted by eight hours and concatenated using DateTime's default
                // format, which depends on the current culture.
                var storageTime = model.Time.ToDateTime().AddHours(8);
                bytesCmdTemp.Add(("存酒时间：" + storageTime).Utf8ToGb2312());
                // Min over model.List picks the earliest expiry to print; model.List must not be
                // null.
                var minExpireTime = model.List.Min(m => m.ExpireTime);
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                var expireTime = minExpireTime.ToDateTime().AddHours(8);
                bytesCmdTemp.Add(("到期时间：" + expireTime).Utf8ToGb2312());

                if (!String.IsNullOrEmpty(model.CardNum))
                {
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    // Each enlarged field is closed with UnDoubleHeightWidth so the lines after it
                    // return to normal size.
                    bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                    bytesCmdTemp.Add(("酒卡号：" + model.CardNum).Utf8ToGb2312());
                    bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                }

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("经办人：" + model.CreateUserName).Utf8ToGb2312());

                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("存酒人：" + model.Name).Utf8ToGb2312());

                if (!String.IsNullOrEmpty(model.TableNum))
                {
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                    bytesCmdTemp.Add(("桌号：" + model.TableNum).Utf8ToGb2312());
                    bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                }

                if (!String.IsNullOrEmpty(model.Phone))
                {
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    bytesCmdTemp.Add(("电话：" + model.Phone).Utf8ToGb2312());
                }
                
                //酒水名称长度=|酒水名称|-|存入||单位|
                int dwLen = paperWidth == 80 ? (int)Math.Floor(24.00) : (int)Math.Floor(16.00);
                int unitLen = paperWidth == 80 ? (int)Math.Floor(12.00) : (int)Math.Floor(8.00);
                int countLen = paperWidth == 80 ? (int)Math.Floor(12.00) : (int)Math.Floor(8.00);
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(EscPosCmd.AlignLeft);
                bytesCmdTemp.Add(($"{"酒水名称".FillRight(dwLen, ' ')}{"存入".FillRight(unitLen, ' ')}{"单位".FillLeft(countLen, ' ')}").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                foreach (DrinkItem drinkItem in model.List)
                {
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    // The item name prints double size on its own line; the next row leaves the
                    // name column blank and puts Count and Unit under the two right-hand headings.
                    bytesCmdTemp.Add(EscPosCmd.DoubleHeightWidth);
                    bytesCmdTemp.Add(drinkItem.CommodityName.Utf8ToGb2312());
                    bytesCmdTemp.Add(EscPosCmd.UnDoubleHeightWidth);
                    bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                    bytesCmdTemp.Add(($"{string.Empty.FillRight(dwLen,' ') }{drinkItem.Count.ToString().FillRight(unitLen, ' ')}{drinkItem.Unit.ToString(CultureInfo.InvariantCulture).FillLeft(countLen, ' ')}").Utf8ToGb2312());
                }
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("店铺：" + storeName).Utf8ToGb2312());
                bytesCmdTemp.Add(EscPosCmd.NewLines(1));
                bytesCmdTemp.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());
                // The paperLine feed is queued before CutPaper so the blank lines come out before
                // the cut; a zero value feeds nothing extra.
                bytesCmdTemp.Add(EscPosCmd.NewLines(paperLine));
                bytesCmdTemp.Add(EscPosCmd.CutPaper);
                // ComposeCommandSequence turns the ordered list into one byte sequence, which is
                // appended to retvals.
                var bytes = EscPosCmd.ComposeCommandSequence(bytesCmdTemp);
                retvals.AddRange(bytes);
            }

            return retvals.ToArray();
        }
    }
}
