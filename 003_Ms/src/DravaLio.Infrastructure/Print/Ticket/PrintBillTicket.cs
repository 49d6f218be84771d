/*
 * Builds the bytes for a shift handover settlement ticket. GenerateCmd takes paper width and feed
 * lines from the device properties, then assembles ESC/POS pieces in print order. First come a
 * centered store name and title, the serial number, a fixed cashier placeholder and the shift
 * number. Then a table of received and refunded amounts per payment type with a total row, a list
 * of revenue figures, and the shift start, end and print times. Paper feed and a cut finish the
 * ticket, and ComposeCommandSequence joins all pieces.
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
    public class PrintBillTicket : IPrintBillTicket
    {
        public byte[] GenerateCmd(SettleBillPrintBillItem model,string storeName ,long serialNumber ,DeviceDto deviceDto)
        {
            var printerHandWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            int lineNumber = printerHandWareArgs.PaperLine;
            int paperWidth = printerHandWareArgs.PaperWidth;
            List<byte> bytes = new List<byte>();
            // Runs once, producing one copy per call.
            for (int i = 0; i < 1; i++)
            {
                // List order is print order. The store name, title and first rule are centered,
                // and the AlignLeft set before the serial number stays in effect to the end, since
                // no later piece changes alignment.
                List<byte[]> cmdContent = new List<byte[]>
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,
                    storeName.Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    "交班轧帐单".Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    (paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312(),
                    EscPosCmd.AlignLeft,
                    EscPosCmd.NewLines(1),
                    ("流水号：" + serialNumber.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("收银员：[无]").Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    EscPosCmd.DoubleHeightWidth,
                    ("班次：" + model.Number.ToString()).Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    (paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312(),
                };
                // Width for each amount column: 17 when the paper width is 80, otherwise 10. The
                // type column is fixed at 11, so the widths sum to 11 + 17 + 17 = 45 or 11 + 10 +
                // 10 = 31.
                int pyconsumeNum = paperWidth == 80 ? 17 : 10;
                cmdContent.Add(EscPosCmd.NewLines(1));
                var text = "支付类型".FillRight(11)+
                            "实收(元)".FillRight(pyconsumeNum)+
                            "退款(元)".FillRight(pyconsumeNum) ;
                cmdContent.Add(text.Utf8ToGb2312());

                // Each payment row is a line feed followed by the type name padded to 11 and the
                // received and refunded amounts padded to pyconsumeNum. In the first three rows,
                // null amounts become empty strings so the cell stays blank. The member and total
                // rows use interpolation, which also turns null into an empty string. detail
                // itself must be non-null, or the first row throws.
                SettleBill2PayType detail = model.SettleBill2PayType;
                //微信
                cmdContent.Add(EscPosCmd.NewLines(1)); var text2 = "微信".FillRight(11) +
                            (detail.WxAmt ?? "").FillRight(pyconsumeNum) +
                            (detail.WxReamt ?? "").FillRight(pyconsumeNum);
                cmdContent.Add(text2.Utf8ToGb2312());
                //支付宝
                cmdContent.Add(EscPosCmd.NewLines(1)); text2 = "支付宝".FillRight(11)+
                            (detail.AliAmt ?? "").FillRight(pyconsumeNum)+
                            (detail.AliReamt ?? "").FillRight(pyconsumeNum) ;
                cmdContent.Add(text2.Utf8ToGb2312());
                //现金
                cmdContent.Add(EscPosCmd.NewLines(1));text2 = "现金".FillRight(11) +
                            (detail.CashAmt ?? "").FillRight(pyconsumeNum) +
                            (detail.CashReamt ?? "").FillRight(pyconsumeNum) ;
                cmdContent.Add(text2.Utf8ToGb2312());
                //会员卡
                cmdContent.Add(EscPosCmd.NewLines(1)); text2 = "会员卡".FillRight(11) +
                            ($"{detail.RalnetoMemberAmt}").FillRight(pyconsumeNum) +
                            ($"{detail.RalnetoMemberReamt}").FillRight(pyconsumeNum);
                cmdContent.Add(text2.Utf8ToGb2312());
                //总计
                cmdContent.Add(EscPosCmd.NewLines(1));
                // The total row prints model.TotalAmt and TotalReAmt as given, not a sum of the
                // rows above, so they agree only if the caller supplies matching values.
                text2 = "总计".FillRight(11) +
                            $"{model.TotalAmt}".FillRight(pyconsumeNum) +
                            $"{model.TotalReAmt}".FillRight(pyconsumeNum);
                cmdContent.Add(text2.Utf8ToGb2312());


                // Each summary line is a label plus the value's ToString. Revenue uses
                // TotalExcludeRechargeAmt, while the paid total reuses the TotalAmt printed in the
                // table.
                cmdContent.Add(EscPosCmd.NewLines(1));
                cmdContent.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //营收总额：

                cmdContent.Add((("营收总额：") + model.TotalExcludeRechargeAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //实收总额：
                cmdContent.Add((("实收总额：") + model.TotalAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //会员充值：
                cmdContent.Add((("会员充值：") + model.MemberRechargeAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //餐饮：
                cmdContent.Add((("餐饮：") + model.FoodAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //酒水：
                cmdContent.Add((("酒水：") + model.BarAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //套餐：
                cmdContent.Add((("套餐：") + model.SetMealAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //预定：
                cmdContent.Add((("预定：") + model.FixedNum.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //扫码点单:
                cmdContent.Add((("扫码点单：") + model.ScanAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                //收银台点单:
                cmdContent.Add((("收银台点单：") + model.CashDeskAmt.ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));


                cmdContent.Add((paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                // StartTime and EndTime go through ToDateTime and gain eight hours, while the
                // print time is DateTime.Now with an explicit format.
                cmdContent.Add(("开始时间：" + model.StartTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                cmdContent.Add(("结束时间：" + model.EndTime.ToDateTime().AddHours(8).ToString()).Utf8ToGb2312());
                cmdContent.Add(EscPosCmd.NewLines(1));
                cmdContent.Add(("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312());
                // Feeds PaperLine blank lines before the cut; a PaperLine of 0 adds nothing, and a
                // negative one throws inside NewLines.
                cmdContent.Add(EscPosCmd.NewLines(lineNumber));
                cmdContent.Add(EscPosCmd.CutPaper);

                var cmd = EscPosCmd.ComposeCommandSequence(cmdContent);
                bytes.AddRange(cmd);
            }
            return bytes.ToArray();
        }

    }
}
