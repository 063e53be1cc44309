using System.Windows;
using System.Windows.Controls;

namespace CalbeTra.Controls
{
    /// <summary>
    /// Interaction logic for PopupText.xaml
    /// </summary>
    public partial class PopupText : UserControl
    {
        public PopupText()
        {
            // Loads the XAML, which holds only an empty Grid.
            InitializeComponent();
        }

    }
}
