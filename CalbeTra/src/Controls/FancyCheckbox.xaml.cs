/*
 * Checkbox-like control holding two bool dependency properties, checked and read-only, and
 * mirroring each into the visibility of elements named in its markup. The property setters set
 * that visibility before storing the value, and the click handler flips the checked state through
 * its setter so the visuals follow. Both setters drive the same Checked element, so whichever was
 * assigned last decides whether it shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalbeTra.Controls
{
    /// <summary>
    /// Interaction logic for FancyCheckbox.xaml
    /// </summary>
    public partial class FancyCheckbox : UserControl
    {
        #region  dependancy properties

        /// <summary>
        /// True hides Checked and shows ReadOnly; false shows Checked and hides ReadOnly, whatever
        /// IsChecked holds. Visibility changes only when the value is assigned through this
        /// property; a value stored straight with SetValue, as by a binding, leaves the elements as
        /// they are.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                if (value)
                {
                    Checked.Visibility = Visibility.Hidden;
                    ReadOnly.Visibility = Visibility.Visible;

                    SetValue(IsReadOnlyProperty, value);
                }
                else
                {
                    Checked.Visibility = Visibility.Visible;
                    ReadOnly.Visibility = Visibility.Hidden;

                    SetValue(IsReadOnlyProperty, value);
                }
            }
        }

        public static readonly DependencyProperty
       IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly),
          typeof(bool), typeof(FancyCheckbox), new PropertyMetadata(false));

        public static readonly DependencyProperty
       IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked),
          typeof(bool), typeof(FancyCheckbox), new PropertyMetadata(false));



        public Brush BackgroundChecked
        {
            get { return (Brush)GetValue(BackgroundCheckedProperty); }
            set { SetValue(BackgroundCheckedProperty, value); }
        }

        /// <summary>
        /// The default is a transparent brush, so no checked background colour shows until one is
        /// set.
        /// </summary>
        public static readonly DependencyProperty
          BackgroundCheckedProperty = DependencyProperty.Register(nameof(BackgroundChecked),
             typeof(Brush), typeof(FancyCheckbox), new PropertyMetadata(Brushes.Transparent));


        /// <summary>
        /// True shows Checked and border_background; false hides both, so assigning this after
        /// IsReadOnly can bring back a Checked that read-only mode hid.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set
            {
                if (value)
                {
                    Checked.Visibility = Visibility.Visible;
                    border_background.Visibility = Visibility.Visible;

                    SetValue(IsCheckedProperty, value);
                }
                else
                {
                    Checked.Visibility = Visibility.Hidden;
                    border_background.Visibility = Visibility.Hidden;

                    SetValue(IsCheckedProperty, value);
                }
            }
        }


        #endregion

        public FancyCheckbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The state is flipped through the IsChecked setter so the elements update, and IsReadOnly
        /// is not consulted.
        /// </summary>
        public void FancyCheckBox_Click(object sender, MouseButtonEventArgs e)
        {
            if (IsChecked)
            {
                IsChecked = false;
            }
            else
            {
                IsChecked = true;
            }
        }
    }
}
