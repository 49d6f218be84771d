/*
 * WPF user control whose constructor only loads its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace DravaLio.WinPos.Views.Wine
{
    /// <summary>
    /// IndexControl.xaml 的交互逻辑
    /// </summary>
    public partial class IndexControl : UserControl
    {
        public IndexControl()
        {
            // Builds the elements declared in XAML; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
