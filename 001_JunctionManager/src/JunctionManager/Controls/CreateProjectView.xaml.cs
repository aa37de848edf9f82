/*
 * Code-behind for the project-creation window that builds its XAML, focuses the ProjectName box
 * for typing, and applies ViewStyler when the window loads.
 */
using System.Windows;
using MelnoRia.JunctionManager.Views;

namespace MelnoRia.JunctionManager.Controls
{
    /// <summary>
    /// Interaction logic for CreateProjectView.xaml
    /// </summary>
    public partial class CreateProjectView
    {
        public CreateProjectView()
        {
            InitializeComponent();
            ProjectName.Focus();
        }

        private void MetroWindowLoaded(object sender, RoutedEventArgs e)
        {
            ViewStyler.OnLoad(this);
        }
    }
}
