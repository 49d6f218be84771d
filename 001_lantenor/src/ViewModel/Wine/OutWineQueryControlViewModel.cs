/*
 * Backs the search page that finds stored-wine records by card or phone number. QueryByNumber
 * rejects an empty CardNum, then on a background task posts the number to the gateway and, on the
 * UI thread, replaces QueryByNumberItems with the returned list; ItemIsEmpty follows the
 * collection's count. Sure opens the take-out page for a chosen record and passes CardNum along,
 * so that page can come back with the same number. SetPageSize derives PageSize from the list's
 * rendered height.
 */
namespace DravaLio.WinPos.ViewModel.Wine
{
    using System;
    using System.Collections.Specialized;
    using System.Threading.Tasks;
    using System.Windows;
    using Castle.Core.Logging;
    using GalaSoft.MvvmLight.Command;
    using Infrastructure.Dto;
    using Infrastructure.Dto.GatewayResDto;
    using Infrastructure.Network;
    using System.Collections.ObjectModel;
    using Func;
    using Func.Extensions;
    using Abp.Dependency;
    using Views.Wine;

    public class OutWineQueryControlViewModel : RalnetoViewModel,ITransientDependency
    {
        private readonly ILogger _logger;
        private readonly HttpUtils _httpUtils;
        private readonly CommUtils _commUtils;

        private int _pageSize;
        private string _cardNum;
        private bool _itemIsEmpty = true;

        private ObservableCollection<QueryByNumberItem> _queryByNumberItems = new ObservableCollection<QueryByNumberItem>();

        private QueryByNumberItem _selectedQueryByNumberItem;

        public OutWineQueryControlViewModel(ILogger logger, HttpUtils httpUtils,CommUtils commUtils)
        {
            _logger = logger;
            _httpUtils = httpUtils;
            _commUtils = commUtils;
            // Starts in the empty state; the handler is attached after Clear, so only later
            // changes update ItemIsEmpty through it.
            ItemIsEmpty = true;
            CardNum = string.Empty;
            QueryByNumberItems.Clear();
            SelectedQueryByNumberItem = null;
            QueryByNumberItems.CollectionChanged += QueryByNumberItems_CollectionChanged;
        }
        public int PageSize
        {
            get => _pageSize;
            set => Set(nameof(PageSize), ref _pageSize, value);
        }
        public bool ItemIsEmpty
        {
            get => _itemIsEmpty;
            set => Set(nameof(ItemIsEmpty), ref _itemIsEmpty, value);
        }
        public string CardNum
        {
            get => _cardNum;
            set => Set(nameof(CardNum), ref _cardNum, value);
        }

        public ObservableCollection<QueryByNumberItem> QueryByNumberItems
        {
            get => _queryByNumberItems;
            set => Set(nameof(QueryByNumberItems), ref _queryByNumberItems, value);
        }

        public QueryByNumberItem SelectedQueryByNumberItem
        {
            get => _selectedQueryByNumberItem;
            set => Set(nameof(SelectedQueryByNumberItem), ref _selectedQueryByNumberItem, value);
        }

        public System.Windows.Input.ICommand QueryCommand => new RelayCommand(QueryByNumber);

        public System.Windows.Input.ICommand SureCommand => new RelayCommand<QueryByNumberItem>(Sure);


        internal void QueryByNumber()
        {
            // An empty number puts the caret at the end of the text box and shows an error instead
            // of calling the gateway.
            if (string.IsNullOrEmpty(CardNum))
            {
                GetView<OutWineQueryControl>().CardNumTextBox.FocusEnd();
                Application.Current.ShowError("请输入酒卡号或手机号");
                return;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Working is set for the duration of the call and cleared in finally, even on
                    // gateway error or exception.
                    Working = true;
                    var gatewayReq = new GatewayInputDto
                    {
                        action = "v1/drinkStorage/queryByNumber",
                        privateData = new {number = CardNum}
                    };
                    var gatewayRes = this._httpUtils.JsonInvoke<DrinkStorageQueryByNumberResDto>(gatewayReq, null);
                    // On a failed result the error is shown and the previous results stay in the
                    // list.
                    if (!gatewayRes.IsOk())
                    {
                        Application.Current.ShowError(gatewayRes.UserFriendlyException());
                        return;
                    }
                    // The list is replaced whole on the dispatcher thread because it is bound to
                    // the view; each Add and Clear also refreshes ItemIsEmpty.
                    App.Dispatcher.Invoke(() =>
                    {
                        QueryByNumberItems.Clear();
                        foreach (var queryByNumberItem in gatewayRes.data.List)
                        {
                            this.QueryByNumberItems.Add(queryByNumberItem);
                        }
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error("SaveWineControlViewModel.QueryByNumber Exception:" + ex.Message, ex);
                    Application.Current.ShowError(ex.Message);
                }
                finally
                {
                    Working = false;
                }
            });
        }

        internal void Sure(QueryByNumberItem queryByNumberItem)
        {
            // CardNum goes with the record so the take-out page's return command can reopen this
            // page with the same number.
            _commUtils.SetFrameContent(new OutWineControl(queryByNumberItem, CardNum));
        }

        internal void SetPageSize()
        {
            var height = GetView<OutWineQueryControl>().ListView.ActualHeight;
            // Rounds down, e.g. a height of 557 gives 557 / 111.32 = 5.003, so 5; before layout
            // ActualHeight is 0 and the result is 0.
            PageSize = (int)Math.Floor(height / 111.32);
        }

        private void QueryByNumberItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Drives ItemIsEmpty from every change to the results collection.
            ItemIsEmpty = QueryByNumberItems.Count == 0;
        }
    }
}
