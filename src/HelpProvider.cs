/*
 * Routes the WPF Help command on every FrameworkElement to a compiled HTML help file through the
 * native HtmlHelpW call. An attached string property marks the elements that enable the command.
 * Execution ignores which element was the source and opens the help file at the topic id taken
 * from the main window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Lic3Conf.Interfaces;

namespace Lic3Conf
{
    internal static class HelpProvider
    {
        /// <summary>
        /// Registered under the name "String". Any non-null value enables Help for that element,
        /// including an empty string.
        /// </summary>
        public static readonly DependencyProperty HelpStringProperty =
            DependencyProperty.RegisterAttached("String", typeof(string), typeof(HelpProvider));

        [Flags]
        public enum HTMLHelpCommand : uint
        {
            HH_DISPLAY_TOPIC = 0x0000,
            HH_DISPLAY_TOC = 0x0001,
            HH_DISPLAY_INDEX = 0x0002,
            HH_DISPLAY_SEARCH = 0x0003,
            HH_DISPLAY_TEXT_POPUP = 0x000e,
            HH_HELP_CONTEXT = 0x000f,
            HH_CLOSE_ALL = 0x0012
        }

        [DllImport("hhctrl.ocx", EntryPoint = "HtmlHelpW", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern IntPtr HtmlHelp(
            IntPtr hWndCaller,
            [MarshalAs(UnmanagedType.LPWStr)]
            string helpFile,
            HTMLHelpCommand command,
            IntPtr data
        );

        /// <summary>
        /// The binding is registered once for the whole class, so it only takes effect after
        /// something first touches HelpProvider, such as a XAML setter.
        /// </summary>
        static HelpProvider()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help,
                    new ExecutedRoutedEventHandler(Executed),
                    new CanExecuteRoutedEventHandler(CanExecute)));
        }

        private static void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;

            if (GetString(element) != null) e.CanExecute = true;
        }

        private static void Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IMainWindowServable service = MainWindow.Instance();

            int context = service.HelpId;

            // A negative id falls back to topic 101, so -1 becomes 101.
            if (context < 0) context = 101;

            string file = App.helpFile;

            // If the help file is missing, nothing happens and no error is reported.
            if (System.IO.File.Exists(file))
            {
                // The context id is passed as the pointer value itself, with no owner window.
                HtmlHelp(IntPtr.Zero, file, HTMLHelpCommand.HH_HELP_CONTEXT, new IntPtr(context));
            }
        }

        public static string GetString(DependencyObject obj)
        {
            return (string)obj.GetValue(HelpStringProperty);
        }

        public static void SetString(DependencyObject obj, string value)
        {
            obj.SetValue(HelpStringProperty, value);
        }
    }
}
