/*
 * Code-behind for a user control that only loads its markup-defined layout.
 */
using System.Windows.Controls;

namespace DriverUpdater.Views
{
    public partial class BuyView : UserControl
    {
        public BuyView()
        {
            InitializeComponent();
        }
    }
}
