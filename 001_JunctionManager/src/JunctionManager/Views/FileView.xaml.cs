namespace MelnoRia.JunctionManager.Views
{
    /// <summary>
    /// Interaction logic for FileView.xaml
    /// </summary>
    public partial class FileView
    {
        public FileView()
        {
            InitializeComponent();
        }
    }
}
