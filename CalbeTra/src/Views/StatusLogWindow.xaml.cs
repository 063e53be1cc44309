/*
 * Code-behind of the status log window; it only loads its XAML.
 */
using System.Windows;

namespace CalbeTra.Views
{
    public partial class StatusLogWindow : Window
    {
        public StatusLogWindow()
        {
            InitializeComponent();
        }
    }
}
