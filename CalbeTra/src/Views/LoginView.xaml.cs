/*
 * Code-behind of the login view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalbeTra.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
