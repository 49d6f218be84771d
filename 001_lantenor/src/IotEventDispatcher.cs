/*
 * Forwards each new IoT message event to a JdControlViewModel resolved from the container and,
 * when the order sheet page is showing in the main window, to that page's view model. Both
 * handlers run on thread-pool tasks, so HandleEvent does not wait for them.
 */
using DravaLio.Infrastructure.RealTime.AliYunIot;
using DravaLio.Infrastructure.RealTime.AliYunIot.EventDatas;
using DravaLio.Infrastructure.RealTime.AliYunIot.IotModels.MessageAlyModels;
using DravaLio.WinPos;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.ViewModel.Wine;
using DravaLio.WinPos.Views.Main;
using Abp.Dependency;
using Abp.Events.Bus.Handlers;
using Abp.Extensions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DravaLio.WinPos
{
  public class IotEventDispatcher : IEventHandler<IotNewMessageEventData>, ISingletonDependency
  {
    public void HandleEvent(IotNewMessageEventData eventData)
    {
      var jdControlViewModel = IocManager.Instance.Resolve<JdControlViewModel>();
      try
      {
        Task.Factory.StartNew(() => { jdControlViewModel.HandleEvent(eventData); });
      }
      catch
      {
        //忽略
      }
      finally
      {
        IocManager.Instance.Release(jdControlViewModel);
      }

      //在应用内通知MainWindow
      App.Dispatcher.Invoke(() =>
      {
        var handle = Application.Current.Windows.Cast<Window>()
                .First(m => m is MainWindow) as MainWindow;

        var indexControl = handle.Frame.Content as Views.OrderSheet.IndexControl;
        // When the frame shows any other page, the event does not reach the order sheet.
        if (indexControl == null)
          return;
        var vm = indexControl.DataContext as ViewModel.OrderSheet.IndexControlViewModel;
        Task.Factory.StartNew(() =>
        {
          vm?.HandleEvent(eventData);
        });
      });
    }
  }
}
