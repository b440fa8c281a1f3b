using System.Windows;

namespace ZALREBEX.Sinoptico.Views
{
    /// <summary>
    /// Interaction logic for DialogoFototeca.xaml
    /// </summary>
    public partial class DialogoFototeca : Window
    {
        /// <summary>
        /// Buttons declared in the XAML have no click handlers attached here.
        /// </summary>
        public DialogoFototeca()
        {
            // Creates the buttons declared in the XAML; must run first.
            InitializeComponent();
        }
    }
}
