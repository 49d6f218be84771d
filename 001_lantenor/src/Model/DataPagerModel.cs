/*
 * Paging state for a list, starting on page 1 of 1 with 8 items per page. MvvmLight's Set raises
 * PropertyChanged only on a change, and nothing here keeps PageIndex within PageCount.
 */
using GalaSoft.MvvmLight;

namespace DravaLio.WinPos.Model
{
    public class DataPagerModel : ViewModelBase
    {
        private int _pageIndex = 1;

        public int PageIndex
        {
            get => _pageIndex;
            set => Set(nameof(PageIndex), ref _pageIndex, value);
        }

        private int _pageCount = 1;

        public int PageCount
        {
            get => _pageCount;
            set => Set(nameof(PageCount), ref _pageCount, value);
        }

        private int _pageSize = 8;

        public int PageSize
        {
            get => _pageSize;
            set => Set(nameof(PageSize), ref _pageSize, value);
        }

        public DataPagerModel()
        {
        }
    }
}
