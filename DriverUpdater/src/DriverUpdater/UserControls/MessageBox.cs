using System;
using System.Windows;

namespace DriverUpdater.UserControls
{
    /// <summary>
    /// Message boxes shown as an overlay of the main window instead of a separate window.
    /// </summary>
    public static class MessageBox
    {
        public static void Show(string text, MessageBoxButton buttons, MessageBoxImage image)
        {
            ShowMessageBoxAndRunAction(text, buttons, image, MessageBoxResult.None, null);
        }

        /// <summary>
        /// Runs action after the user closed the message with expectedResult.
        /// </summary>
        public static void ShowMessageBoxAndRunAction(string text, MessageBoxButton buttons, MessageBoxImage image, MessageBoxResult expectedResult, Action action)
        {
            MainWindow window = MainWindow.getInstance();
            window.Dispatcher.BeginInvoke(new Action(() =>
                window.ShowMessageBoxOverlay(new MessageView(text, buttons, image), expectedResult, action)));
        }
    }
}
