/*
 * Code-behind of the dashboard view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalbeTra.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
