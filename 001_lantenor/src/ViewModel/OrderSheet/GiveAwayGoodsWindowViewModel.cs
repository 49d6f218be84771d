/*
 * Runs the dialog that gives away part of the order line selected in the booked table's local
 * order. The quantity starts at that line's GoodsCount, and Add and Reduce keep it between 1 and
 * that count. On confirm, an already confirmed line is given away at once through a gateway call
 * on a background task. Any other line gets the quantity and reason passed back through the view
 * for the caller to apply.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model;
using DravaLio.WinPos.Model.OrderSheet;
using DravaLio.WinPos.Views.OrderSheet;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    public class GiveAwayGoodsWindowViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly HttpUtils _httpUtils;
        private readonly Castle.Core.Logging.ILogger _logger;
        /// <summary>
        /// Quantity to give away, limited to the range 1 to GoodsCount by AddCommand and
        /// ReduceCommand.
        /// </summary>
        private int _number;
        private ObservableCollection<string> _reasons = new ObservableCollection<string>();
        private BookTableModel _selectedBookTableModel;
        /// <summary>
        /// Stays null until the user picks one of Reasons, and is sent or returned as it stands.
        /// </summary>
        private string _selectedReason;

        public GiveAwayGoodsWindowViewModel(
            HttpUtils httpUtils,
            Castle.Core.Logging.ILogger logger)
        {
            _httpUtils = httpUtils;
            _logger = logger;
        }

        public BookTableModel SelectedBookTableModel
        {
            get { return _selectedBookTableModel; }
            set => Set(nameof(SelectedBookTableModel), ref _selectedBookTableModel, value);
        }

        public ObservableCollection<string> Reasons
        {
            get { return _reasons; }
            set => Set(nameof(Reasons), ref _reasons, value);
        }

        public string SelectedReason
        {
            get { return _selectedReason; }
            set => Set(nameof(SelectedReason), ref _selectedReason, value);
        }

        public int Number
        {
            get { return _number; }
            set => Set(nameof(Number), ref _number, value);
        }

        public ICommand SureCommand => new RelayCommand(ExecuteSure);

        public ICommand CloseCommand => new RelayCommand(() => { SetDialogResult(false); });
        public ICommand AddCommand => new RelayCommand(() =>
        {
            // Example: with GoodsCount 3 and Number 3, another Add shows the maximum of 3 instead
            // of raising Number.
            var maxCount = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel.GoodsCount;
            if (Number + 1 <= maxCount)
                Number++;
            else
                Application.Current.ShowInformation(string.Format("赠送的最大数量为{0}", maxCount));
        });

        public ICommand ReduceCommand => new RelayCommand(() =>
        {
            // Stops at 1; a Reduce from 1 does nothing and shows no message.
            if (Number - 1 >= 1) Number--;
        });

        internal void ExecuteSure()
        {
            // The "CONFIRM" status decides the route: such lines go to the server, any other line
            // is handled by the caller.
            if ("CONFIRM" == SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel.GoodsStatus)
            {
                // The gateway call runs off the UI thread while Working marks the dialog busy. The
                // finally block clears Working on success, failure and exception alike.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Working = true;
                        // The request names the remote order, the order detail and the commodity
                        // of the selected line, with the chosen quantity and reason.
                        var addReq = new GatewayInputDto(ServicesEnum.CarPos)
                        {
                            action = "v1/MallPayOrder/giveCommodity",
                            privateData = new
                            {
                                Id = SelectedBookTableModel.RemoteOrder.Id,
                                OrderDetailsId = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel
                                    .Id,
                                MallCommodityId = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup
                                    .SelectedGoodsModel.MallCommondity,
                                CommondityNum = Number,
                                GiveReason = SelectedReason
                            }
                        };
                        var addRes = _httpUtils.JsonInvoke<object>(addReq, null);
                        // On a gateway error the message is shown and the dialog stays open; the
                        // dialog result is set only on success.
                        if (!addRes.IsOk())
                        {
                            Application.Current.ShowError(addRes.UserFriendlyException());
                            return;
                        }

                        SetDialogResult(true);
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged with their stack and shown to the user, and the
                        // dialog stays open.
                        _logger.Error("GiveAwayGoodsWindowViewModel.ExecuteSure Exception:" + e.Message, e);
                        Application.Current.ShowError(e.Message);
                    }
                    finally
                    {
                        Working = false;
                    }
                });
            }
            else
            {
                // Unconfirmed lines return a tuple of the quantity and the reason through the
                // view's ReturnValue.
                GetView<GiveAwayGoodsWindow>().ReturnValue = Tuple.Create<int, string>(Number, SelectedReason);
                SetDialogResult(true);
            }
        }

        /// <summary>
        /// SelectedBookTableModel must be set before this runs. Each call appends the three preset
        /// reasons again.
        /// </summary>
        internal void AfterViewLoadedInit()
        {
            Reasons.Add("新人免单");
            Reasons.Add("赠品");
            Reasons.Add("其他");
            Number = SelectedBookTableModel.LocalOrder.SelectedGoodsGroup.SelectedGoodsModel.GoodsCount;
        }
    }
}
