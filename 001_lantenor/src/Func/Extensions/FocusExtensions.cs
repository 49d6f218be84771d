/*
 * Both overloads focus first and then set a zero-length selection at the end of the text.
 */
using System.Reflection;
using System.Windows.Controls;

namespace DravaLio.WinPos.Func.Extensions
{
    /// <summary>
    /// 输入框获取焦点并把光标移到末尾
    /// </summary>
    public static class FocusExtensions
    {
        public static void FocusEnd(this TextBox textBox)
        {
            textBox.Focus();
            textBox.Select(textBox.Text.Length, 0);
        }

        public static void FocusEnd(this PasswordBox passwordBox)
        {
            passwordBox.Focus();
            // PasswordBox has no public Select, so its non-public one is found by reflection; if
            // none is found, only the focus happens.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
        }
    }
}
