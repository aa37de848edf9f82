/*
 * Code-behind for a metro window that builds its XAML, puts keyboard focus on the Cbb control, and
 * hands styling to ViewStyler once the window has loaded.
 */
using System.Windows;
using MelnoRia.JunctionManager.Views;

namespace MelnoRia.JunctionManager.Controls
{
    /// <summary>
    /// Interaction logic for AddBindingView.xaml
    /// </summary>
    public partial class AddBindingView
    {
        public AddBindingView()
        {
            InitializeComponent();
            Cbb.Focus();
        }

        private void MetroWindowLoaded(object sender, RoutedEventArgs e)
        {
            ViewStyler.OnLoad(this);
        }
    }
}
