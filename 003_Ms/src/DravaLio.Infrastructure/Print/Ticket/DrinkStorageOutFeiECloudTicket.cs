/*
 * Builds the same wine-retrieval slip as DrinkStorageOutTicket, but as one text string with inline
 * tags such as <CB>, <C>, <B> and <BR> instead of ESC/POS commands. Device properties supply the
 * paper width and feed count. Items are listed in model order without grouping. The finished
 * string is percent-encoded and returned as UTF-8 bytes.
 */
using System;
using System.Globalization;
using System.Text;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Func.Extensions;
using DravaLio.Infrastructure.Print.Device;
using Abp.Extensions;

namespace DravaLio.Infrastructure.Print.Ticket
{
    public class DrinkStorageOutFeiECloudTicket : IDrinkStorageOutFeiECloudTicket
    {
        public byte[] GenerateCmd(DrinkStorageReceiptVo model, string storeName, long serialNumber, DeviceDto deviceDto)
        {
            var args = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            var feedLine = args.PaperLine;
            var paperType = args.PaperWidth;

            var result = "<CB>" + storeName + "</CB><BR>";
            result = result + "<C>取酒单</C><BR>";
            result = result + (paperType == 80 ? "------------------------------------------------" : "-------------------------------") + "<BR>";

            result = result + ($"流水号:{serialNumber}<BR>");
            result = result + ($"取酒时间:{model.Time.ToDateTime().AddHours(8)}<BR>");
            // The handler and pickup-person lines are always printed, even when empty. The table
            // number and phone lines appear only when non-empty.
            result = result + ("经办人:" + model.CreateUserName) + "<BR>";
            result = result + ("取酒人:" + model.Name) + "<BR>";
            if (!string.IsNullOrEmpty(model.TableNum))
            {
                result = result + ("<B>桌号:" + model.TableNum + "</B>") + "<BR>";
            }

            if (!string.IsNullOrEmpty(model.Phone))
            {
                result = result + ("电话:" + model.Phone) + "<BR>";
            }

            // Column widths: name 24, count 12, unit 12 for width 80; otherwise 16, 8 and 8. Each
            // item prints its name on one line, then a second line with a blank name column
            // followed by the count and unit.
            var nameLength = (int)Math.Floor(paperType == 80 ? 24 * 1.0 : 16 * 1.0);//产品名称长度

            var numLength = (int)Math.Floor(paperType == 80 ? 32 * 0.375 : 32 * 0.25);//购买数量
            var subTotalLength = (int)Math.Floor(paperType == 80 ? 32 * 0.375 : 32 * 0.25);//小计
            result = result + (paperType == 80 ? "------------------------------------------------" : "-------------------------------") + "<BR>";
            result = result + ("酒水名称".FillRight(nameLength, ' ') + "取出".FillRight(numLength, ' ') + "单位".FillLeft(subTotalLength, ' ')) + "<BR>";
            result = result + (paperType == 80 ? "------------------------------------------------" : "-------------------------------") + "<BR>";

            foreach (DrinkItem item in model.List)
            {
                result = result + ("<B>" + item.CommodityName + "</B>") + "<BR>";
                result = result + (string.Empty.FillRight(nameLength, ' ') + item.Count.ToString().FillRight(numLength, ' ') + item.Unit.ToString(CultureInfo.InvariantCulture).FillLeft(subTotalLength, ' ')) + "<BR>";
            }

            result = result + (paperType == 80 ? "------------------------------------------------" : "-------------------------------") + "<BR>";
            result = result + ("店铺:" + storeName) + "<BR>";
            result = result + ($"打印时间:{DateTime.Now:yyyy/MM/dd HH:mm:ss}<BR>");

            // Adds PaperLine extra line breaks; this format emits no cut command.
            for (int i = 0; i < feedLine; i++)
            {
                result = result + "<BR>";
            }

            // EscapeDataString percent-encodes the tags, spaces and Chinese text, so the returned
            // UTF-8 bytes are all ASCII.
            result = Uri.EscapeDataString(result);

            return Encoding.UTF8.GetBytes(result);
        }
    }
}
