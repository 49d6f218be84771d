/*
 * Pager control whose page index, page size and page count are dependency properties. The previous
 * and next buttons and Enter in the page box all go through GoTo. GoTo range-checks the target,
 * stores it in PageIndex and only then raises the bubbling PageChanged event, so handlers read the
 * new page from PageIndex. A target outside 1..PageCount, or equal to the current page, changes
 * nothing and raises no event.
 */
using System.Windows;
using System.Windows.Input;

namespace DravaLio.WinPos.Controls
{
    /// <summary>
    /// 分页控件: 上一页/下一页/输入页码回车跳转,用户翻页时触发PageChanged
    /// </summary>
    public partial class DataPager
    {
        /// <summary>
        /// Registered as two-way by default, so a bound page index flows back to its source when
        /// the user pages.
        /// </summary>
        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register("PageIndex", typeof(int), typeof(DataPager),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public int PageIndex
        {
            get => (int)GetValue(PageIndexProperty);
            set => SetValue(PageIndexProperty, value);
        }

        public static readonly DependencyProperty PageSizeProperty =
            DependencyProperty.Register("PageSize", typeof(int), typeof(DataPager), new PropertyMetadata(8));

        public int PageSize
        {
            get => (int)GetValue(PageSizeProperty);
            set => SetValue(PageSizeProperty, value);
        }

        public static readonly DependencyProperty PageCountProperty =
            DependencyProperty.Register("PageCount", typeof(int), typeof(DataPager), new PropertyMetadata(1));

        public int PageCount
        {
            get => (int)GetValue(PageCountProperty);
            set => SetValue(PageCountProperty, value);
        }

        public static readonly RoutedEvent PageChangedEvent =
            EventManager.RegisterRoutedEvent("PageChanged", RoutingStrategy.Bubble, typeof(PageChangedRouteEventHandler), typeof(DataPager));

        public event PageChangedRouteEventHandler PageChanged
        {
            add => AddHandler(PageChangedEvent, value);
            remove => RemoveHandler(PageChangedEvent, value);
        }

        public DataPager()
        {
            InitializeComponent();
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            GoTo(PageIndex - 1);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            GoTo(PageIndex + 1);
        }

        private void PageIndexTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Enter is marked handled so parent elements do not also react to it.
            e.Handled = true;
            if (int.TryParse(PageIndexTextBox.Text, out var pageIndex))
            {
                GoTo(pageIndex);
            }
            // If Text is bound, this runs even after a parse failure or a rejected page,
            // re-reading the bound source so text like "abc" or an out-of-range number does not
            // stay in the box.
            PageIndexTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateTarget();
        }

        /// <summary>
        /// 跳转到指定页,页码超出范围时不跳转
        /// </summary>
        private void GoTo(int pageIndex)
        {
            // Example: on page 3 of 3, Next calls GoTo(4), which stops here.
            if (pageIndex < 1 || pageIndex > PageCount || pageIndex == PageIndex) return;
            PageIndex = pageIndex;
            RaiseEvent(new PageChangedEventArgs(PageChangedEvent, this));
        }
    }
}
