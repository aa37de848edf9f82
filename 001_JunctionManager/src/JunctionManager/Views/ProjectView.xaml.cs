namespace MelnoRia.JunctionManager.Views
{
    /// <summary>
    /// Interaction logic for ProjectView.xaml
    /// </summary>
    public partial class ProjectView
    {
        public ProjectView()
        {
            InitializeComponent();
        }
    }
}
