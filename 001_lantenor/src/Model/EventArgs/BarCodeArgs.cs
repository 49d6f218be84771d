/*
 * Carries a scanned payment barcode and the payment type it is for. Both setters raise
 * PropertyChanged on every assignment, even when the new value equals the old one.
 */
using DravaLio.WinPos.Model.Enum;
using DravaLio.WinPos.ViewModel;

namespace DravaLio.WinPos.Model.EventArgs
{
    /// <summary>
    /// 支付条码扫描
    /// </summary>
    public class BarCodeArgs : RalnetoViewModel
    {
        private string _barCode;

        public string BarCode
        {
            get => _barCode;
            set
            {
                _barCode = value;
                RaisePropertyChanged(nameof(BarCode));
            }
        }

        private PayTypeEnum _payType;

        public PayTypeEnum PayType
        {
            get => _payType;
            set
            {
                _payType = value;
                RaisePropertyChanged(nameof(PayType));
            }
        }
    }
}
