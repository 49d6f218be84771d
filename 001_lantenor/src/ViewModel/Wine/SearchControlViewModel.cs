/*
 * Searches drink storage records page by page and shows the detail lines of the selected record.
 * Changing SearchText, JdType or DrinkStorageStatus resets the DataPager to page 1 and calls
 * QueryStorageRecords. That method sends the filters to the gateway on a background task and
 * refills StorageRecordModels on the UI thread. Selecting the first result raises PropertyChanged
 * again, and the handler copies that record's StorageRecordDetailList into StorageDetailModels.
 * The page size is derived from the data grid's current height each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Castle.Core.Logging;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Dto.GatewayResDto;
using DravaLio.Infrastructure.Network;
using DravaLio.WinPos.Func.Extensions;
using DravaLio.WinPos.Model.Enum;
using DravaLio.WinPos.MessageBox;
using DravaLio.WinPos.ViewModel.Bill;
using DravaLio.WinPos.Views.Wine;
using GalaSoft.MvvmLight.Command;
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel.Wine
{
    public class SearchControlViewModel : RalnetoViewModel, ITransientDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;

        public SearchControlViewModel(ILogger logger, HttpUtils httpUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            // Subscribed in the constructor so any filter change triggers a new search from page
            // 1.
            PropertyChanged += SearchControlViewModel_PropertyChanged;
        }

        #region Public Properties

        /// <summary>
        /// Chooses the actionType sent with the query; its backing field is _storageType.
        /// </summary>
        public JdTypeEnum JdType
        {
            get => _storageType;
            set => Set(ref _storageType, value);
        }

        /// <summary>
        /// Chooses which status names go into the actions list of the query.
        /// </summary>
        public DrinkStorageStatusEnum DrinkStorageStatus
        {
            get => _drinkStorageStatus;
            set => Set(ref _drinkStorageStatus, value);
        }

        public ObservableCollection<DrinkStorageRecordItem> StorageRecordModels
        {
            get => _storageRecordModels;
            set => Set(ref _storageRecordModels, value);
        }

        public ObservableCollection<StorageRecordDetailListItem> StorageDetailModels
        {
            get => _storageDetailModels;
            set => Set(ref _storageDetailModels, value);
        }

        public DrinkStorageRecordItem SelectedStorageRecordModel
        {
            get => _selectedStorageRecordModel;
            set => Set(ref _selectedStorageRecordModel, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => Set(ref _searchText, value);
        }

        private JdTypeEnum _storageType;

        private DrinkStorageStatusEnum _drinkStorageStatus;

        private ObservableCollection<DrinkStorageRecordItem> _storageRecordModels =
            new ObservableCollection<DrinkStorageRecordItem>();

        private ObservableCollection<StorageRecordDetailListItem> _storageDetailModels =
            new ObservableCollection<StorageRecordDetailListItem>();

        private DrinkStorageRecordItem _selectedStorageRecordModel;

        private string _searchText;

        #endregion Public Properties

        /// <summary>
        /// Reads the grid height on every access, takes away 40 units and divides by a 40-unit row:
        /// a 440-unit grid gives (440 - 40) / 40 = 10 rows.
        /// </summary>
        public int PageSize => (int) Math.Floor((GetView<SearchControl>().StorageRecordDataGrid.ActualHeight - 40) / 40);

        internal void QueryStorageRecords()
        {
            var searchControl = GetView<SearchControl>();
            // Page size and index are captured on the UI thread because the task below cannot
            // touch WPF controls.
            int pageSize = PageSize;
            int pageIndex = searchControl.DataPager.PageIndex;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Working = true;
                    var actions = new List<string>();
                    // Each single status adds its own name and jumps to the ALL case, which sends
                    // the request, so for WAIT the list holds just "WAIT". ALL itself sends an
                    // empty actions list. An undefined value throws, and the catch below logs it
                    // and shows it.
                    switch (DrinkStorageStatus)
                    {
                        case DrinkStorageStatusEnum.WAIT:
                            actions.Add(DrinkStorageStatusEnum.WAIT.ToString());
                            goto case DrinkStorageStatusEnum.ALL;
                        case DrinkStorageStatusEnum.CHECK:
                            actions.Add(DrinkStorageStatusEnum.CHECK.ToString());
                            goto case DrinkStorageStatusEnum.ALL;
                        case DrinkStorageStatusEnum.SUCCESS:
                            actions.Add(DrinkStorageStatusEnum.SUCCESS.ToString());
                            goto case DrinkStorageStatusEnum.ALL;
                        case DrinkStorageStatusEnum.FAIL:
                            actions.Add(DrinkStorageStatusEnum.FAIL.ToString());
                            goto case DrinkStorageStatusEnum.ALL;
                        case DrinkStorageStatusEnum.ALL:
                            // actionType is null for All, "OUT" for OutWine and "SAVE" for any
                            // other JdType value; keyword carries SearchText as it is, including
                            // null.
                            var gInputDto = new GatewayInputDto
                            {
                                action = "v1/drinkStorage/record",
                                privateData = new
                                {
                                    pageIndex,
                                    pageSize,
                                    keyword = SearchText,
                                    actionType = JdType switch
                                    {
                                        JdTypeEnum.All => null,
                                        JdTypeEnum.OutWine => "OUT",
                                        _ => "SAVE"
                                    },
                                    actions
                                }
                            };
                            var gatewayRes =
                                _httpUtils.JsonInvoke<DrinkStorageRecordResDto>(gInputDto, null);

                            // On a gateway error the current list and selection stay as they were.
                            if (!gatewayRes.IsOk())
                            {
                                Application.Current.ShowError(gatewayRes.UserFriendlyException());
                                return;
                            }


                            // Refilled on the UI thread. Selecting the first row there makes the
                            // handler rebuild the detail list on that thread too, and an empty
                            // page sets the selection to null, which clears the details.
                            App.Dispatcher.Invoke(() =>
                            {
                                StorageRecordModels.Clear();

                                foreach (var drinkStorageRecordItem in gatewayRes.data.Rows)
                                {
                                    StorageRecordModels.Add(drinkStorageRecordItem);
                                }

                                SelectedStorageRecordModel = StorageRecordModels.FirstOrDefault();
                                // Page count rounds up: 41 records at 10 per page give 4.1, so 5
                                // pages.
                                searchControl.DataPager.PageCount = (int) Math.Ceiling(
                                    (double) gatewayRes.data.Total / pageSize);
                            });
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("SearchControlViewModel.QueryStorageRecords Exception:" + e.Message, e);
                    Application.Current.ShowError(e.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        private void SearchControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var control = GetView<SearchControl>();
            switch (e.PropertyName)
            {
                case nameof(SearchText):
                case nameof(JdType):
                case nameof(DrinkStorageStatus):
                    // A filter changes the result set, so paging restarts at page 1 before
                    // querying.
                    control.DataPager.PageIndex = 1;
                    QueryStorageRecords();
                    break;
                // The detail list is cleared and refilled rather than replaced, so the same
                // ObservableCollection instance is kept for the view.
                case nameof(SelectedStorageRecordModel):
                    if (SelectedStorageRecordModel is null)
                    {
                        StorageDetailModels.Clear();
                        return;
                    }

                    StorageDetailModels.Clear();
                    foreach (var storageRecordDetailListItem in SelectedStorageRecordModel.StorageRecordDetailList)
                    {
                        StorageDetailModels.Add(storageRecordDetailListItem);
                    }

                    break;
            }
        }
    }
}
