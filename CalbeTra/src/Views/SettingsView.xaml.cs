/*
 * Code-behind of the settings view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalbeTra.Views
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
