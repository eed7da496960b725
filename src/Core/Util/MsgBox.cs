/*
 * Shows WPF message boxes whose caption, buttons and icon are chosen by MsgBoxType. Info and Error
 * show an OK button, and Select asks Yes/No with No preselected. Any other type shows a plain box
 * with only the text. When owner belongs to another thread, the call is re-sent synchronously
 * through owner's Dispatcher and the caller blocks until the box closes. owner is used only for
 * this thread check and is not passed to MessageBox as a parent window. Show_NoRet does the same
 * but discards the result.
 */
using System;
using System.Threading;
using System.Windows;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class MsgBox
    {
        public static MessageBoxResult Show(MsgBoxType Type, FrameworkElement owner, string Text)
        {
            // A null owner skips marshalling, so the box is shown on the calling thread.
            if (owner != null && owner.Dispatcher.Thread != Thread.CurrentThread)
            {
                // Invoke is synchronous, so the result chosen on the owner's thread is returned
                // here.
                return (MessageBoxResult)owner.Dispatcher.Invoke(new DelegateShow(Show), new object[] { Type, owner, Text });
            }
            switch (Type)
            {
                case MsgBoxType.Info:
                    return MessageBox.Show(Text, "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                case MsgBoxType.Error:
                    return MessageBox.Show(Text, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                case MsgBoxType.Select:
                    return MessageBox.Show(Text, "询问", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                default:
                    return MessageBox.Show(Text);
            }
        }

        public static void Show_NoRet(MsgBoxType Type, FrameworkElement owner, string Text)
        {
            if (owner != null && owner.Dispatcher.Thread != Thread.CurrentThread)
            {
                owner.Dispatcher.Invoke(new Action<MsgBoxType, FrameworkElement, string>(Show_NoRet), new object[] { Type, owner, Text });
                return;
            }
            switch (Type)
            {
                case MsgBoxType.Info:
                    MessageBox.Show(Text, "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                case MsgBoxType.Error:
                    MessageBox.Show(Text, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                case MsgBoxType.Select:
                    MessageBox.Show(Text, "询问", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    return;
                default:
                    MessageBox.Show(Text);
                    return;
            }
        }
    }
}
