/*
 * A commodity row with a chosen quantity and unit, mapped from the store's commodity DTO through
 * AutoMapFrom. Units are offered as ComboBoxElement items in GoodsUnits, and SelectedGoodsUnit
 * holds the choice.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using Abp.AutoMapper;
using DravaLio.Infrastructure.Dto.GatewayResDto;

namespace DravaLio.WinPos.Model.Wine
{
    [AutoMapFrom(typeof(MallCommodityGetAllCommodityByStoreIdResDto))]
    public class GoodsInfoModel : ViewModelBase
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string UnitMeasurement { get; set; }

        private int _quantity;

        public int Quantity
        {
            get => _quantity;
            set => Set(nameof(Quantity), ref _quantity, value);
        }

        private bool _allowSelectUnit;

        public bool AllowSelectUnit
        {
            get => _allowSelectUnit;
            set => Set(nameof(AllowSelectUnit), ref _allowSelectUnit, value);
        }

        /// <summary>
        /// Starts as an empty collection, so bindings have a list before any units are loaded.
        /// </summary>
        private ObservableCollection<ComboBoxElement> _goodsUnits = new ObservableCollection<ComboBoxElement>();
        public bool IsComplete { get; set; }

        public ObservableCollection<ComboBoxElement> GoodsUnits
        {
            get => _goodsUnits;
            set => Set(nameof(GoodsUnits), ref _goodsUnits, value);
        }

        /// <summary>
        /// Not checked against GoodsUnits, and AllowSelectUnit is not tied to what the list holds.
        /// </summary>
        private ComboBoxElement _selectedGoodsUnit;

        public ComboBoxElement SelectedGoodsUnit
        {
            get => _selectedGoodsUnit;
            set => Set(nameof(SelectedGoodsUnit), ref _selectedGoodsUnit, value);
        }
    }
}
