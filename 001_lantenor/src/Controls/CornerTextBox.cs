/*
 * Declares a TextBox subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace DravaLio.WinPos.Controls
{
    public class CornerTextBox : TextBox
    {
    }
}
