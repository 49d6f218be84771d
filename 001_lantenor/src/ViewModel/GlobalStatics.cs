using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using Forms = System.Windows.Forms;

namespace DravaLio.WinPos.ViewModel
{
    /// <summary>
    /// 公共静态属性
    /// </summary>
    public class GlobalStatics : RalnetoViewModel
    {
        /// <summary>
        /// Shared instance, so every binding sees the same connection flag.
        /// </summary>
        public static GlobalStatics Instance { get; } = new GlobalStatics();

        private bool _iotIsConnected;
        public bool IotIsConnected
        {
            get => _iotIsConnected;
            set => Set(() => IotIsConnected, ref _iotIsConnected, value);
        }

        public string FileVersion => FileVersionInfo.GetVersionInfo(Path.Combine(Forms.Application.StartupPath, "lantenor.exe")).FileVersion;

        public string CopyRight => ((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute))).Copyright;
    }
}
