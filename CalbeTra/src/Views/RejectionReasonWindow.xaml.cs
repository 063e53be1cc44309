/*
 * Code-behind of the rejection-reason window; it only loads its XAML.
 */
using System.Windows;

namespace CalbeTra.Views
{
    public partial class RejectionReasonWindow : Window
    {
        public RejectionReasonWindow()
        {
            InitializeComponent();
        }
    }
}
