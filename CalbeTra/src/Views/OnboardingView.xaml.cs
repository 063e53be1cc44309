/*
 * Code-behind of the onboarding view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CalbeTra.Views
{
    public partial class OnboardingView : UserControl
    {
        public OnboardingView()
        {
            InitializeComponent();
        }
    }
}
