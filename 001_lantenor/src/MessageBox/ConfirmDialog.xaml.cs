/*
 * Code-behind for a confirmation dialog whose message comes as styled text runs or one plain
 * string; its two buttons set DialogResult to true or false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

namespace DravaLio.WinPos.MessageBox
{
  /// <summary>
  /// ConfirmDialog.xaml 的交互逻辑
  /// </summary>
  public partial class ConfirmDialog
  {
    /// <summary>
    /// The string overload leaves the title as set in XAML; here each Run must not already belong
    /// to another text element, or adding it throws.
    /// </summary>
    public ConfirmDialog(IEnumerable<Run> title, IEnumerable<Run> msg)
    {
      InitializeComponent();
      foreach (var item in title)
      {
        TitleTextBlock.Inlines.Add(item);
      }

      foreach (var item in msg)
      {
        MsgTextBlock.Inlines.Add(item);
      }
    }


    public ConfirmDialog(string msg)
    {
      InitializeComponent();
      MsgTextBlock.Text = msg;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private void Sure_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }


  }
}
