/*
 * Holds the position and notification count of the floating message window, and saves the position
 * to the application configuration whenever the view moves the window.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows;
using DravaLio.WinPos.Views.Popup;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Func;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DravaLio.WinPos.ViewModel.Popup
{
    /// <summary>
    /// 消息悬浮窗口
    /// </summary>
    public class TouchWindowViewModel : RalnetoViewModel,ISingletonDependency
    {
        private readonly IAppConfigManager _appConfigManager;

        private double _windowLeft;
        private double _windowTop;

        private int _notifyNumber;

        public double WindowLeft
        {
            get => _windowLeft;
            set
            {
                // Both setters write the pair "left,top" under TouchWindowLocation, so a
                // horizontal move still saves the current top; with left 120 and top 300 the
                // stored value is "120,300". A NaN value is kept in the field but triggers no
                // write.
                Set(ref _windowLeft, value);
                if (!double.IsNaN(value))
                {
                    _appConfigManager.Write(new List<string[]>()
                    {
                        new []{ "TouchWindowLocation", $"{_windowLeft},{_windowTop}" }
                    });
                }
            }
        }

        public double WindowTop
        {
            get => _windowTop;
            set
            {
                Set(ref _windowTop, value);
                if (!double.IsNaN(value))
                {
                    _appConfigManager.Write(new List<string[]>() { new[] { "TouchWindowLocation", $"{_windowLeft},{_windowTop}" } });
                }
            }
        }
   
        /// <summary>
        /// Only notifies the view; unlike the position, it is not saved.
        /// </summary>
        public int NotifyNumber
        {
            get => _notifyNumber;
            set => Set(ref _notifyNumber, value);
        }

        public TouchWindowViewModel(IAppConfigManager appConfigManager)
        {
            _appConfigManager = appConfigManager;
        }
    }
}
