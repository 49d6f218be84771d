/*
 * Switches the shared content frame between the Wine screens in response to a string command
 * parameter.
 */
using System.Windows.Input;
using DravaLio.WinPos.Views.Wine;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    public class IndexControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly Func.CommUtils _commUtils;

        public IndexControlViewModel(Func.CommUtils commUtils)
        {
            _commUtils = commUtils;
        }

        /// <summary>
        /// Ids "1", "2" and "3" load a new save, out-query or search control each time; any other
        /// id, including null, leaves the frame unchanged.
        /// </summary>
        public ICommand SwitchContentCommand => new RelayCommand<string>(contentId =>
        {
            switch (contentId)
            {
               
                case "1":
                    _commUtils.SetFrameContent(new SaveWineControl());
                    break;
                case "2":
                    _commUtils.SetFrameContent(new OutWineQueryControl());
                    break;
                case "3":
                    _commUtils.SetFrameContent(new SearchControl());
                    break;
                default:
                    break;
            }
        });
    }
}
