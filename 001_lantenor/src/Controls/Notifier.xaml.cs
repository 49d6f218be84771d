/*
 * Stacks pop-up notification windows from the top of the screen, each centred horizontally in the
 * work area. A shared static list holds the open notifiers in load order. Loading a window appends
 * it below the current stack. Closing a window removes it and re-stacks the rest so that no gap
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Castle.Components.DictionaryAdapter;

namespace DravaLio.WinPos.Controls
{
    /// <summary>
    /// Notifier.xaml 的交互逻辑
    /// </summary>
    public partial class Notifier : Window
    {
        /// <summary>
        /// This list is shared by every Notifier and is also the lock object, so position updates
        /// and list changes happen one at a time.
        /// </summary>
        public static List<Notifier> AllNotifiers = new EditableList<Notifier>();

        public Notifier()
        {
            InitializeComponent();
             this.Loaded += Notifier_Loaded;
        }
        
        /// <summary>
        /// 关闭窗口
        /// </summary>
        void CloseThis()
        {
            lock (AllNotifiers)//防止多次push进来的消息可能对Top造成影响
            {
                this.Close();
                AllNotifiers.Remove(this);
                
                // The remaining windows are re-stacked from 0 with a 1-unit gap, so heights 40 and
                // 60 give tops 0 and 41.
                var height = 0d;
                AllNotifiers.ForEach(m =>
                {
                    m.Top = height;
                    height += m.ActualHeight + 1;
                });
            }
        }

        private void Notifier_Loaded(object sender, RoutedEventArgs e)
        {
            lock (AllNotifiers)//防止多次push进来的消息可能对Top造成影响
            {
                var left = (SystemParameters.WorkArea.Width/2) - (this.ActualWidth/2);
                // This sums each open notifier's height plus 1, so with heights 40 and 60 the new
                // window gets top 102.
                var top = AllNotifiers.Sum(m => m.ActualHeight + 1);
                this.Left = left;
                this.Top = top;
                AllNotifiers.Add(this);
                
            }
        }

        private void CloseStoryboard_OnCompleted(object sender, EventArgs e)
        {
            // The storyboard and the close button both end in CloseThis.
            CloseThis();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseThis();
        }
    }
}
