/*
 * Builds a drink-storage deposit receipt as one text message with inline tags such as <CB>, <C>,
 * <B> and <BR>, then percent-encodes it and returns its UTF-8 bytes. PaperWidth from the device
 * Properties chooses between the 80 layout and a narrower one, and PaperLine adds trailing blank
 * lines. The order of the appends fixes the printed order: header, deposit details, the optional
 * card, table and phone lines, the item table, then store and print time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Print.Device;
using Abp.Extensions;

namespace DravaLio.Infrastructure.Print.Ticket
{
    public class DrinkStorageSaveFeiECloudTicket : IDrinkStorageSaveFeiECloudTicket
    {
        /// <summary>
        /// 提供给飞印打印机生成的打印报文
        /// </summary>
        public byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            // ToJson turns the device Properties into PrinterHandWareArgs; only PaperLine and
            // PaperWidth are read from it.
            var handWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var paperLine = handWareArgs.PaperLine;
            var paperWidth = handWareArgs.PaperWidth;
            //构造飞印打印报文
            var cmdContent = $"<CB>{storeName}</CB><BR>";
            cmdContent += $"<C>存酒单</C><BR>";
            cmdContent += $"{(paperWidth == 80 ? "------------------------------------------------" : "-------------------------------")}" +
                          "<BR>";
            cmdContent += $"流水号:{serialNumber}<BR>";
            cmdContent += $"存酒时间:{model.Time.ToDateTime().AddHours(8)}<BR>";
            // The earliest ExpireTime among all items is printed as the single due time, shifted
            // by the same eight hours as the storage time; a null List throws here.
            cmdContent += $"到期时间:{model.List.Min(m => m.ExpireTime).ToDateTime().AddHours(8)}<BR>";
            if (!String.IsNullOrEmpty(model.CardNum))
            {
                cmdContent += $"<B>酒卡号:{model.CardNum}</B><BR>";
            }

            cmdContent += $"经办人:{model.CreateUserName}<BR>";
            cmdContent += $"存酒人:{model.Name}<BR>";
            if (!String.IsNullOrEmpty(model.TableNum))
            {
                cmdContent += $"<B>桌号:{model.TableNum}</B><BR>";
            }

            if (!String.IsNullOrEmpty(model.Phone))
            {
                cmdContent += $"电话:{model.Phone}<BR>";
            }

            //酒水名称长度=|酒水名称|-|存入||单位|
            int dwLen = paperWidth == 80 ? (int)Math.Floor(24.00) : (int)Math.Floor(16.00);
            int unitLen = paperWidth == 80 ? (int)Math.Floor(12.00) : (int)Math.Floor(8.00);
            int countLen = paperWidth == 80 ? (int)Math.Floor(12.00) : (int)Math.Floor(8.00);
            cmdContent += $"{(paperWidth == 80 ? "------------------------------------------------" : "-------------------------------")}<BR>";
            cmdContent += $"{"酒水名称".FillRight(dwLen, ' ')}{"存入".FillRight(unitLen, ' ')}{"单位".FillLeft(countLen, ' ')}<BR>";
            cmdContent += $"{(paperWidth == 80 ? "------------------------------------------------" : "-------------------------------")}<BR>";
            foreach (DrinkItem drinkItem in model.List)
            {
                cmdContent += $"<B>{drinkItem.CommodityName}</B><BR>";
                // Each item takes two lines: its name in bold, then a row whose first column is
                // blank, so Count and Unit sit under the two right-hand headings.
                cmdContent += $"{string.Empty.FillRight(dwLen,' ') }{drinkItem.Count.ToString().FillRight(unitLen, ' ')}{drinkItem.Unit.ToString(CultureInfo.InvariantCulture).FillLeft(countLen, ' ')}<BR>";
            }
            cmdContent += $"{(paperWidth==80?"------------------------------------------------":"-------------------------------")}<BR>";
            cmdContent += $"店铺:{storeName}<BR>";
            cmdContent += $"打印时间:{DateTime.Now:yyyy/MM/dd HH:mm:ss}<BR>";
            // A paperLine of zero or less adds no extra lines.
            for (int i = 0; i < paperLine; i++)
            {
                cmdContent += "<BR>"; // 增加纸张的行数,对应 并设置进纸值
            }
            // The whole message, tags included, is percent-encoded before conversion, so the
            // returned bytes are all ASCII characters.
            cmdContent = Uri.EscapeDataString(cmdContent);
            //返回飞印打印机底层报文
            return Encoding.UTF8.GetBytes(cmdContent);
        }
    }
}
