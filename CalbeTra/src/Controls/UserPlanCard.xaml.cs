using System.Windows;
using System.Windows.Controls;

namespace CalbeTra.Controls
{
    /// <summary>
    /// Interaction logic for UserPlanCard.xaml
    /// </summary>
    public partial class UserPlanCard : UserControl
    {
        public UserPlanCard()
        {
            // Loads the XAML, where a Viewbox scales the svg69 canvas.
            InitializeComponent();
        }
    }
}
