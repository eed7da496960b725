/*
 * A modal WPF dialog that asks the user for a line or block of text. The static Show methods
 * create a new dialog with the given owner and call one of the instance ShowDialog overloads.
 * Those set the title, prompt and optional starting text, set up the input box for single-line or
 * multi-line entry, and then block. The constructor connects the Accept and Cancel buttons to
 * DialogResult. The result is the entered text, or null when the dialog is cancelled or closed. A
 * new instance is created on each call, because a closed WPF window cannot be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace quaravel.IntegratedMarketing.Core.Util
{
    /// <summary>
    /// inputbox.xaml 的交互逻辑
    /// </summary>
    public partial class InputBox : Window
    {
        /// <summary>
        /// Single gives a one-line box where Enter presses Accept. Multiple gives a 130-pixel
        /// wrapping box where Enter starts a new line.
        /// </summary>
        public enum InputBoxMode
        {
            Single,
            Multiple
        }

        public static string Show(InputBoxMode Mode,Window Owner, string Prompt)
        {
            InputBox dlg = new InputBox();
            dlg.Owner = Owner;
            return dlg.ShowDialog(Mode, Prompt);
            
        }
        public static string Show(InputBoxMode Mode, Window Owner, string Title, string Prompt, string Default)
        {
            InputBox dlg = new InputBox();
            dlg.Owner = Owner;
            return dlg.ShowDialog(Mode, Title, Prompt, Default);
        }

        public string ShowDialog(InputBoxMode Mode,string Prompt)
        {
            // The title is copied from the application's main window, so this overload needs a
            // running WPF application with MainWindow set.
            this.Title = System.Windows.Application.Current.MainWindow.Title;
            this.Label.Text = Prompt;
            switch (Mode)
            { 
                case InputBoxMode.Single:
                    this.Accept.IsDefault = true;
                    this.Input.TextWrapping = TextWrapping.NoWrap;
                    this.Input.AcceptsReturn = false;
                    this.Input.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.InputHeight.Height = new GridLength(23);
                    break;
                case InputBoxMode.Multiple:
                    this.Accept.IsDefault = false;
                    this.Input.TextWrapping = TextWrapping.Wrap;
                    this.Input.AcceptsReturn = true;
                    this.Input.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    this.InputHeight.Height = new GridLength(130);
                    break;
            }
            
            // Blocks until a button sets DialogResult or the window is closed. Closing with the
            // title-bar button yields false and therefore null. An accepted empty box returns "",
            // which callers can tell apart from a cancel.
            bool? ret = this.ShowDialog();
            if (ret.HasValue == false || ret.Value == false)
                return null;
            return this.Input.Text;
        }

        public string ShowDialog(InputBoxMode Mode, string Title,string Prompt, string Default)
        {
            this.Title = Title;
            this.Label.Text = Prompt;
            // Only this overload fills in starting text; the other leaves the box as the XAML
            // defines it.
            this.Input.Text = Default;
            switch (Mode)
            { 
                case InputBoxMode.Single:
                    this.Accept.IsDefault = true;
                    this.Input.TextWrapping = TextWrapping.NoWrap;
                    this.Input.AcceptsReturn = false;
                    this.Input.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.InputHeight.Height = new GridLength(23);
                    break;
                case InputBoxMode.Multiple:
                    this.Accept.IsDefault = false;
                    this.Input.TextWrapping = TextWrapping.Wrap;
                    this.Input.AcceptsReturn = true;
                    this.Input.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    this.InputHeight.Height = new GridLength(130);
                    break;
            }
            
            bool? ret = this.ShowDialog();
            if (ret.HasValue == false || ret.Value == false)
                return null;
            return this.Input.Text;
        }

        public InputBox()
        {
            InitializeComponent();
            // Setting DialogResult on a modal window closes it and becomes the value returned by
            // ShowDialog.
            this.Accept.Click += delegate { this.DialogResult = true; };
            this.Cancel.Click += delegate { this.DialogResult = false; };
        }
    }
}
