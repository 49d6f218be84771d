/*
 * Lets the user pick a destination table for an operation on an already selected table, runs that
 * operation through the gateway, and closes the picker dialog. The caller sets
 * IndexSelectedBookTableModel (the source table) and OperateName. The view then calls Dispatch
 * with the table the user tapped. Dispatch either transfers the source to the picked table, or,
 * after a confirmation dialog, merges the picked table into the source; both requests run on a
 * background task through BookTableOperate. Only on success is the dialog closed, on the UI
 * thread, with the picked table's Id as ReturnValue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DravaLio.WinPos.Views.OrderSheet;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Func;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.MessageBox;
using DravaLio.WinPos.Model.OrderSheet;
using Castle.Core.Logging;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.OrderSheet
{
    /// <summary>
    /// 选择桌位
    /// </summary>
    public class ChoiceTableWindowViewModel : RalnetoViewModel,ISingletonDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;

        public ChoiceTableWindowViewModel(ILogger logger, HttpUtils httpUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
        }

        /// <summary>
        /// The table the operation starts from; Dispatch reads its Id and TableNum, so it must be
        /// set before Dispatch runs. The view model is registered as a singleton, so this value and
        /// OperateName carry over between openings of the window.
        /// </summary>
        private BookTableModel _indexSelectedBookTableModel;
        public BookTableModel IndexSelectedBookTableModel
        {
            get => _indexSelectedBookTableModel;
            set => Set(ref _indexSelectedBookTableModel, value);
        }

        private ObservableCollection<BookTableModel> _bookTableModels = new ObservableCollection<BookTableModel>();
        public ObservableCollection<BookTableModel> BookTableModels
        {
            get => _bookTableModels;
            set => Set(ref _bookTableModels, value);
        }

        /// <summary>
        /// Chooses the branch in Dispatch: "转台" transfers and "合并台" merges; any other value makes
        /// Dispatch do nothing.
        /// </summary>
        private string _operateName;
        public string OperateName
        {
            get => _operateName;
            set => Set(ref _operateName, value);
        }

        public ICommand CloseCommand
        {
            get
            {
                // Cancelling leaves a null ReturnValue and a false DialogResult, which the caller
                // can tell apart from a completed operation.
                return new RelayCommand(() =>
                {
                    var choiceTableNoWindow = this.GetView<ChoiceTableWindow>();
                    choiceTableNoWindow.ReturnValue = null;
                    choiceTableNoWindow.DialogResult = false;
                },false);
            }
        }

        /// <summary>
        /// bookTableModel is the table the user picked as the destination for the current
        /// OperateName.
        /// </summary>
        internal void Dispatch(BookTableModel bookTableModel)
        {
            switch (OperateName)
            {
                case "转台":
                {
                    // The transfer goes from the selected table to the picked one, so
                    // fromBookTableId is the source and toBookTableId the destination.
                    var turnTableData = new
                    {
                        fromBookTableId = IndexSelectedBookTableModel.Id,
                        toBookTableId = bookTableModel.Id
                    };
                    // The gateway call blocks, so it runs off the UI thread, and the window's
                    // results must then be set back through the dispatcher. On failure the window
                    // stays open, because BookTableOperate has already shown the error.
                    Task.Factory.StartNew(() =>
                    {
                        if (BookTableOperate("v1/BookTable/turnTable", turnTableData))
                        {
                            App.Dispatcher.Invoke(() =>
                            {
                                var choiceTableNoWindow = this.GetView<ChoiceTableWindow>();
                                choiceTableNoWindow.ReturnValue = bookTableModel.Id;
                                choiceTableNoWindow.DialogResult = true;
                            });
                        }
                    });
                    break;
                }
                case "合并台":
                {
                    // Both table numbers are drawn in this brush so they stand out in the
                    // confirmation text; a null TableNum is shown as an empty run.
                    var brush = new SolidColorBrush(Color.FromRgb(0xFF, 0x8F, 0x00));
                    List<Run> messages = new List<Run>()
                    {
                        new Run("是否将"),
                        new Run(bookTableModel.TableNum ?? "") { Foreground = brush },
                        new Run("号合并到"),
                        new Run(IndexSelectedBookTableModel.TableNum ?? "") { Foreground = brush },
                        new Run("号桌？此操作不可撤销。")
                    };
                    List<Run> remarkMessages = new List<Run>()
                    {
                        new Run("合并后"),
                        new Run(bookTableModel.TableNum ?? "") { Foreground = brush },
                        new Run("号桌已点的菜品将和"),
                        new Run(IndexSelectedBookTableModel.TableNum ?? "") { Foreground = brush },
                        new Run("号桌合并，"),
                        new Run(bookTableModel.TableNum ?? "") { Foreground = brush },
                        new Run("号桌将会空出来。")
                    };
                    ConfirmDialog confirmDialog = new ConfirmDialog(messages, remarkMessages)
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    // ShowDialog blocks until the user answers; declining or closing the dialog
                    // gives a non-true result, and then nothing is sent.
                    bool? dialogResult = confirmDialog.ShowDialog();

                    if (dialogResult != true)
                    {
                        return;
                    }

                    // The selected table's Id comes first and the picked one second; the
                    // confirmation text describes the picked table being merged into the selected
                    // one and left empty.
                    var mergeTableData = new
                    {
                        bookTableIds = new string[]
                        {
                            IndexSelectedBookTableModel.Id,
                            bookTableModel.Id
                        }
                    };
                    Task.Factory.StartNew(() =>
                    {
                        if (BookTableOperate("v1/BookTable/mergeTable", mergeTableData))
                        {
                            App.Dispatcher.Invoke(() =>
                            {
                                var choiceTableNoWindow = this.GetView<ChoiceTableWindow>();
                                choiceTableNoWindow.ReturnValue = bookTableModel.Id;
                                choiceTableNoWindow.DialogResult = true;
                            });
                        }
                    });

                    break;
                }
            }
        }

        /// <summary>
        /// Sends one gateway request with the given action and payload and returns true only when
        /// the response is OK. A non-OK response or any exception shows an error and returns false.
        /// Working is set for the duration and cleared in finally whatever the outcome.
        /// </summary>
        private bool BookTableOperate(string action, object data)
        {
            try
            {
                Working = true;
                GatewayInputDto gatewayInput = new GatewayInputDto(ServicesEnum.Pos)
                {
                    action = action,
                    privateData = data
                };
                GatewayOutputDto<dynamic> gatewayResDto = _httpUtils.JsonInvoke<dynamic>(gatewayInput, null);
                if (!gatewayResDto.IsOk())
                {
                    Application.Current.ShowError(gatewayResDto.UserFriendlyException());
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"ChoiceTableWindowViewModel.BookTableOperate Exception:{e.Message}", e);
                Application.Current.ShowError(e.Message);
            }
            finally
            {
                Working = false;
            }
            return false;
        }
    }
}
