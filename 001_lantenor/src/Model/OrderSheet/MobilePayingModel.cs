/*
 * Holds a pending mobile payment: the scanned barcode with its pay type, and the amount to charge.
 * ITransientDependency makes ABP's container create a new instance for each resolve.
 */
using DravaLio.WinPos.Model.EventArgs;
using DravaLio.WinPos.ViewModel;
using Abp.Dependency;

namespace DravaLio.WinPos.Model.OrderSheet
{
    public class MobilePayingModel : RalnetoViewModel,ITransientDependency
    {
        public MobilePayingModel()
        {
        }

        private BarCodeArgs _barCodeArgs;

        public BarCodeArgs BarCodeArgs
        {
            get => _barCodeArgs;
            set => Set(nameof(BarCodeArgs), ref _barCodeArgs, value);
        }

        private decimal _payAmount;

        public decimal PayAmount
        {
            get => _payAmount;

            set => Set(nameof(PayAmount), ref _payAmount, value);
        }
    }
}
