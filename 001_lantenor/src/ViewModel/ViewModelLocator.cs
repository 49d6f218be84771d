/*
 * Exposes the application's view models as properties for views to bind to, each resolved from the
 * ABP IoC container at the moment it is read. Whether a read returns a shared or a fresh object
 * depends on how that type is registered; types marked ITransientDependency, such as the Wine view
 * models shown, yield a new instance on every read. Most properties are static, while a few are
 * instance members and therefore need an instance of the locator to bind through.
 */
using Abp.Dependency;

namespace DravaLio.WinPos.ViewModel
{
    /// <summary>
    ///     定位器类
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Each getter calls Resolve anew, so two reads of a transient type give two unrelated
        /// objects; keep a reference instead of reading the property again when state must be
        /// shared.
        /// </summary>
        public static Login.LoginWindowViewModel LoginPage => IocManager.Instance.Resolve<Login.LoginWindowViewModel>();

        #region Wine

        /// <summary>
        /// Resolves the Wine IndexControlViewModel, which gets a CommUtils from the container
        /// through its constructor.
        /// </summary>
        public static Wine.IndexControlViewModel WineIndexControl => IocManager.Instance.Resolve<Wine.IndexControlViewModel>();

        public static Wine.SaveWineControlViewModel WineSaveWineControl => IocManager.Instance.Resolve<Wine.SaveWineControlViewModel>();

        public static Wine.OutWineControlViewModel WineOutWineControl => IocManager.Instance.Resolve<Wine.OutWineControlViewModel>();

        public static Wine.OutWineQueryControlViewModel WineOutWineQueryControl => IocManager.Instance.Resolve<Wine.OutWineQueryControlViewModel>();

        /// <summary>
        /// Named StorageRecordControl but resolves the Wine SearchControlViewModel.
        /// </summary>
        public static Wine.SearchControlViewModel StorageRecordControl => IocManager.Instance.Resolve<Wine.SearchControlViewModel>();

        public static Wine.InputCustomerInfoWindowViewModel WineInputCustomerInfoWindow => IocManager.Instance.Resolve<Wine.InputCustomerInfoWindowViewModel>();
        
        public static Wine.JdControlViewModel JdControl => IocManager.Instance.Resolve<Wine.JdControlViewModel>();

        public static Wine.SurplusAuditWindowViewModel WineSurplusAuditWindow => IocManager.Instance.Resolve<Wine.SurplusAuditWindowViewModel>();

        /// <summary>
        /// Instance property, unlike its neighbours, so a static binding path will not find it; it
        /// resolves a transient view model whose constructor receives a logger and an HttpUtils.
        /// </summary>
        public Wine.CancelReasonWindowViewModel CancelReasonWindow => IocManager.Instance.Resolve<Wine.CancelReasonWindowViewModel>();
        
        /// <summary>
        /// Also an instance property; returns a new transient view model whose reason list stays
        /// empty until the view calls its load initialiser.
        /// </summary>
        public Wine.IgnoreJdReasonWindowViewModel IgnoreJdReasonWindow => IocManager.Instance.Resolve<Wine.IgnoreJdReasonWindowViewModel>();

        #endregion

        #region More

        public static More.IndexControlViewModel MoreIndexControl => IocManager.Instance.Resolve<More.IndexControlViewModel>();

        public static More.ChangePwdWindowViewModel ChangePwdWindow => IocManager.Instance.Resolve<More.ChangePwdWindowViewModel>();

        #endregion

        #region Shift

        public static Shift.IndexControlViewModel ShiftIndexControl => IocManager.Instance.Resolve<Shift.IndexControlViewModel>();

        #endregion

        #region Bill

        public static Bill.IndexControlViewModel BillIndexControl => IocManager.Instance.Resolve<Bill.IndexControlViewModel>();

        public static Bill.DetailControlViewModel BillDetailControl => IocManager.Instance.Resolve<Bill.DetailControlViewModel>();
        public static Bill.BillRefundWindowViewModel BillRefundWindow => IocManager.Instance.Resolve<Bill.BillRefundWindowViewModel>();

        #endregion

        #region Member

        public static Member.IndexControlViewModel MemberIndexControl => IocManager.Instance.Resolve<Member.IndexControlViewModel>();

        public static Member.AddMemberWindowViewModel AddMemberWindow => IocManager.Instance.Resolve<Member.AddMemberWindowViewModel>();

        public static Member.RechargeWindowViewModel RechargeWindow => IocManager.Instance.Resolve<Member.RechargeWindowViewModel>();

        public static Member.DetailWindowViewModel DetailWindow => IocManager.Instance.Resolve<Member.DetailWindowViewModel>();
        #endregion

        #region OrderSheet

        public static OrderSheet.IndexControlViewModel OrderSheetIndexControl => IocManager.Instance.Resolve<OrderSheet.IndexControlViewModel>();

        public static OrderSheet.OpenTableWindowViewModel OpenTableWindow => IocManager.Instance.Resolve<OrderSheet.OpenTableWindowViewModel>();

        public static OrderSheet.SettlementWindowViewModel SettlementWindow => IocManager.Instance.Resolve<OrderSheet.SettlementWindowViewModel>();
        
        public static OrderSheet.RefundGoodsWindowViewModel RefundGoodsWindow => IocManager.Instance.Resolve<OrderSheet.RefundGoodsWindowViewModel>();
        
        public static OrderSheet.GiveAwayGoodsWindowViewModel GiveAwayGoodsWindow => IocManager.Instance.Resolve<OrderSheet.GiveAwayGoodsWindowViewModel>();

        public static OrderSheet.OrderRemarkWindowViewModel OrderRemarkWindow => IocManager.Instance.Resolve<OrderSheet.OrderRemarkWindowViewModel>();
        
        public static OrderSheet.EditSetMealWindowViewModel EditSetMealWindow => IocManager.Instance.Resolve<OrderSheet.EditSetMealWindowViewModel>();
        
        #endregion

        #region Goods

        public static Goods.IndexControlViewModel GoodsIndexControl => IocManager.Instance.Resolve<Goods.IndexControlViewModel>();

        #endregion
        
        #region Reserve

        public static Reserve.IndexControlViewModel ReserveIndexControl => IocManager.Instance.Resolve<Reserve.IndexControlViewModel>();

        #endregion


        #region Popup
        /// <summary>
        /// Listed under Popup although the type lives in the OrderSheet namespace, as does
        /// ChoiceTableWindowViewModel below.
        /// </summary>
        public static OrderSheet.GoodsNumberWindowViewModel GoodsNumberWindow => IocManager.Instance.Resolve<OrderSheet.GoodsNumberWindowViewModel>();
        
        public static OrderSheet.ChoiceTableWindowViewModel ChoiceTableWindow => IocManager.Instance.Resolve<OrderSheet.ChoiceTableWindowViewModel>();
        /// <summary>
        /// Instance property resolving the Popup TouchWindowViewModel.
        /// </summary>
        public Popup.TouchWindowViewModel TouchWindow => IocManager.Instance.Resolve<Popup.TouchWindowViewModel>();
        
        /// <summary>
        /// Named CheckUpdateWindow but resolves DownloadUpdateWindowViewModel; also an instance
        /// property.
        /// </summary>
        public Popup.DownloadUpdateWindowViewModel CheckUpdateWindow => IocManager.Instance.Resolve<Popup.DownloadUpdateWindowViewModel>();
        #endregion


        #region Print

        public static Print.PrintJobControlViewModel PrintJobControl => IocManager.Instance.Resolve<Print.PrintJobControlViewModel>();

        #endregion

        #region Main

        /// <summary>
        /// Resolves the main window's view model from the container, the same way as every other
        /// entry.
        /// </summary>
        public static Main.MainWindowViewModel MainWindow => IocManager.Instance.Resolve<Main.MainWindowViewModel>();

        #endregion
    }
}
