using DriverUpdater.Commands;
using DriverUpdater.Models;
using DriverUpdater.Properties;
using DriverUpdater.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriverUpdater.Views
{
    public partial class BackupView : UserControl
    {
        public BackupView()
        {
            InitializeComponent();
        }


        private void CollectionViewSource_Filter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            // Items that are not a Driver keep Accepted at its default of true, so they stay
            // listed.
            if (e.Item is Driver myDriver)
            {
                // Prevent drivers without an Inf filename (for deleting) from displaying.
                if (string.IsNullOrWhiteSpace(myDriver.DriverInfFilename))
                {
                    e.Accepted = false;
                    return;
                }
                e.Accepted = true;
            }
        }


        /// <summary>
        /// Triggers when the mouse wheel is scrolled while hovering over the listbox. Scrolls n lines per click of the mouse wheel.
        /// </summary>
        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Negative Delta means the wheel turned toward the user, so scroll down. Each notch
            // moves the outer ScrollViewer ScrollSpeed lines; zero or less moves nothing.
            if (e.Delta < 0) // Reverse
            {
                for (int i = 0; i < Settings.Default.ScrollSpeed; i++)
                {
                    listBoxScrollViewer.LineDown();
                }
                return;
            }
            for (int i = 0; i < Settings.Default.ScrollSpeed; i++)
            {
                listBoxScrollViewer.LineUp();
            }
        }
    }
}
