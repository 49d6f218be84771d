/*
 * Attached properties that let a PasswordBox's password take part in data binding, plus watermark
 * and corner-radius values. Setting EnableBinding to true subscribes to PasswordChanged, so each
 * edit copies Password into BindedPassword. The change callback of BindedPassword then writes the
 * value back into the box and positions the caret at the end. An equality check before copying
 * keeps the two handlers from feeding each other.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DravaLio.WinPos.Controls
{
    public static class PasswordBoxAttached
    {
        #region EnableBinding 可以采用Binding绑定方式即public string Password

        // Using a DependencyProperty as the backing store for EnableBinding.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EnableBindingProperty =
            DependencyProperty.RegisterAttached("EnableBinding", typeof(bool), typeof(PasswordBoxAttached), new UIPropertyMetadata(false, OnEnableBindingChanged));

        public static bool GetEnableBinding(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableBindingProperty);
        }

        public static void SetEnableBinding(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableBindingProperty, value);
        }

        /// <summary>
        /// This callback for EnableBinding ignores any object that is not a PasswordBox.
        /// </summary>
        private static void OnEnableBindingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is PasswordBox passwordBox)
            {
                // Detaching first means repeated true values leave one subscription and false
                // leaves none; removing a handler that was never added does nothing.
                passwordBox.PasswordChanged -= PasswordBoxPasswordChanged;
                if ((bool)e.NewValue)
                {
                    passwordBox.PasswordChanged += PasswordBoxPasswordChanged;
                }
            }

        }

        #endregion

        #region BindedPassword 绑定密码

        // Using a DependencyProperty as the backing store for BindedPassword.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BindedPasswordProperty =
            DependencyProperty.RegisterAttached("BindedPassword", typeof(string), typeof(PasswordBoxAttached), new UIPropertyMetadata(string.Empty, OnBindedPasswordChanged));

        public static string GetBindedPassword(DependencyObject obj)
        {
            return (string)obj.GetValue(BindedPasswordProperty);
        }

        public static void SetBindedPassword(DependencyObject obj, string value)
        {
            obj.SetValue(BindedPasswordProperty, value);
        }

        /// <summary>
        /// This runs whenever BindedPassword changes, whether from a bound source or from
        /// PasswordBoxPasswordChanged. The metadata does not bind two-way by default, so a binding
        /// must request Mode=TwoWay for typed text to reach its source.
        /// </summary>
        private static void OnBindedPasswordChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is PasswordBox passwordBox)
            {
                // A null value becomes an empty password.
                passwordBox.Password = e.NewValue?.ToString() ?? string.Empty;
                // This looks up a non-public instance method named Select and calls it with start
                // set to the password length and a length of 0. For "abc" that is Select(3, 0),
                // which puts the caret after the last character. If the lookup returns null, the
                // ?. skips the call.
                var method = passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic);
                method?.Invoke(passwordBox, new object[] { passwordBox.Password.Length, 0 });
            }
        }


        #endregion

        #region 水印
        // Using a DependencyProperty as the backing store for WaterContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WaterContentProperty =
            DependencyProperty.Register("WaterContent", typeof(string), typeof(PasswordBoxAttached));

        /// <summary>
        /// WaterContent, WaterForeground and CornerRadius have no change callbacks here; they only
        /// store values on the object.
        /// </summary>
        public static string GetWaterContent(DependencyObject obj)
        {
            return (string)obj.GetValue(WaterContentProperty);
        }

        public static void SetWaterContent(DependencyObject obj, string value)
        {
            obj.SetValue(WaterContentProperty, value);
        }

        // Using a DependencyProperty as the backing store for WaterForeground.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WaterForegroundProperty =
            DependencyProperty.RegisterAttached("WaterForeground", typeof(SolidColorBrush), typeof(PasswordBoxAttached));

        public static SolidColorBrush GetWaterForeground(DependencyObject obj)
        {
            return (SolidColorBrush)obj.GetValue(WaterForegroundProperty);
        }

        public static void SetWaterForeground(DependencyObject obj, SolidColorBrush value)
        {
            obj.SetValue(WaterForegroundProperty, value);
        }


        // Using a DependencyProperty as the backing store for CornerRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(PasswordBoxAttached));

        public static CornerRadius GetCornerRadius(DependencyObject obj)
        {
            return (CornerRadius)obj.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject obj, CornerRadius value)
        {
            obj.SetValue(CornerRadiusProperty, value);
        }
        #endregion

        /// <summary>
        /// This handler is subscribed only while EnableBinding is true, and it copies the typed
        /// password into BindedPassword.
        /// </summary>
        private static void PasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = (PasswordBox)sender;
            // Equal values are skipped. If the write-back in OnBindedPasswordChanged raises this
            // handler again, the values already match, so the cycle ends.
            if (!string.Equals(GetBindedPassword(passwordBox), passwordBox.Password))
            {
                SetBindedPassword(passwordBox, passwordBox.Password);
            }
        }

    }
}
