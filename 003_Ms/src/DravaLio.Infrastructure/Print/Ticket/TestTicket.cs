/*
 * Builds a self-test ticket that prints the printer's own settings. GenerateCmd gets
 * PrinterHandWareArgs from the device properties and emits everything in one
 * ComposeCommandSequence call. It starts with a centered double-size title and a rule sized by
 * paper width. Left-aligned lines follow for device name and id, port type, paper width, feed
 * lines, network address and port, file name, serial port name, baud rate and print time, then
 * paper feed and a cut.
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
    public class TestTicket : ITestTicket
    {
        public byte[] GenerateCmd(DeviceDto deviceDto)
        {
            var printerHandWareArgs = deviceDto.Properties.ToJson<PrinterHandWareArgs>();
            int lineNumber = printerHandWareArgs.PaperLine;
            // Only a width of exactly 80 selects the long rule below.
            int paperWidth = printerHandWareArgs.PaperWidth;
            List<byte> bytes = new List<byte>();
            // The body runs once, giving a single test page.
            for (int i = 0; i < 1; i++)
            {
                // Network, file and serial fields all print regardless of PointType, showing
                // whatever values are stored; the port type text comes from
                // PrinterFactory.GetPointTypeChinese.
                var cmdContent = EscPosCmd.ComposeCommandSequence(new List<byte[]> 
                {
                    EscPosCmd.Init,
                    EscPosCmd.AlignCenter,
                    EscPosCmd.DoubleHeightWidth,
                    "以下是打印机属性".Utf8ToGb2312(),
                    EscPosCmd.UnDoubleHeightWidth,
                    EscPosCmd.NewLines(1),
                    (paperWidth == 80 ? "------------------------------------------------" : "-------------------------------").Utf8ToGb2312(),
                    EscPosCmd.AlignLeft,
                    EscPosCmd.NewLines(1),
                    ("设备名称：" + deviceDto.DeviceName).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("设备Id：" + deviceDto.Id).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("端口类型：" + PrinterFactory.GetPointTypeChinese(printerHandWareArgs.PointType)).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("纸张宽度：" + printerHandWareArgs.PaperWidth.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("走纸行数：" + printerHandWareArgs.PaperLine.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("网络IP：" + printerHandWareArgs.Address).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("网络端口：" + printerHandWareArgs.Port.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("文件名称：" + printerHandWareArgs.FileName).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("串口名称：" + printerHandWareArgs.PortName).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("串口波特率：" + printerHandWareArgs.BaudRate.ToString()).Utf8ToGb2312(),
                    EscPosCmd.NewLines(1),
                    ("打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Utf8ToGb2312(),
                    EscPosCmd.NewLines(lineNumber),
                    EscPosCmd.CutPaper,
                });
                bytes.AddRange(cmdContent);
            }
            return bytes.ToArray();
        }
    }
}
