/*
 * Control bytes and ready-made ESC/POS command sequences for the ticket builders, plus two
 * helpers: NewLines makes a run of line feeds, and ComposeCommandSequence joins a list of byte
 * arrays into one buffer that a printer can send in a single write.
 */
using System.Collections.Generic;
using System.Linq;

namespace DravaLio.Infrastructure.Print.Device
{
    /// <summary>
    /// 打印命令处理类
    /// </summary>
    public class EscPosCmd
    {
        #region 控制字符
        internal const byte ESC = 0x1b;
        internal const byte FS = 0x1c;
        internal const byte GS = 0x1d;
        internal const byte DLE = 0x10;
        internal const byte HT = 0x09;
        internal const byte LF = 0x0a;
        internal const byte CR = 0x0d;
        #endregion
        #region 打印指令
        /// <summary>
        /// These are public static arrays shared by every ticket; writing into one would change all
        /// later output, so callers must only read them.
        /// </summary>
        public static byte[] Init = new byte[] { EscPosCmd.ESC, 0x40 };
        public static byte[] AlignLeft = new byte[] { EscPosCmd.ESC, 0x61, 0x00 };
        public static byte[] AlignCenter = new byte[] { EscPosCmd.ESC, 0x61, 0x01 };
        public static byte[] FontBlod = new byte[] { EscPosCmd.ESC, 0x45, 0x00 };
        public static byte[] FontUnBlod = new byte[] { EscPosCmd.ESC, 0x45, 0x1 };
        public static byte[] AlignRight = new byte[] { EscPosCmd.ESC, 0x61, 0x02 };
        public static byte[] CutPaper = new byte[] { EscPosCmd.GS, 0x56, 0x42, 0x00 };
        public static byte[] DoubleHeightWidth = new byte[] { EscPosCmd.ESC, 0x21, 0x30 };
        public static byte[] UnDoubleHeightWidth = new byte[] { EscPosCmd.ESC, 0x21, 0x00, EscPosCmd.ESC, 0x21, 0x00 };
        #endregion
        #region 内容处理
        /// <summary>
        /// Returns lineNumber LF bytes, e.g. NewLines(3) gives { 0x0a, 0x0a, 0x0a }. Zero yields an
        /// empty array, and a negative count throws OverflowException from the allocation.
        /// </summary>
        public static byte[] NewLines(int lineNumber) 
        {
            byte[] lines = new byte[lineNumber];
            for (int i = 0; i < lineNumber; i++)
            {
                lines[i] = EscPosCmd.LF;
            }
            return lines;
        } 
        /// <summary>
        /// Copies the arrays into one new array in list order; an empty list gives an empty array.
        /// </summary>
        public static byte[] ComposeCommandSequence(List<byte[]> commands)
        {
            List<byte> cmds = new List<byte>();
            foreach (var cmd in commands)
            {
                cmds.AddRange(cmd);
            }
            return cmds.ToArray();
        }
        #endregion
    }
}
