using System.Windows;
using System.Windows.Threading;
using Abp;

namespace DravaLio.WinPos
{
    public partial class App : Application
    {
        /// <summary>
        /// UI线程的Dispatcher(工作线程通过它切回UI线程)
        /// </summary>
        public new static Dispatcher Dispatcher => Current.Dispatcher;

        /// <summary>
        /// Abp启动器
        /// </summary>
        internal static AbpBootstrapper Bootstrapper { get; private set; }
    }
}
