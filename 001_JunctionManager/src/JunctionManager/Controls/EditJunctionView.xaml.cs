namespace MelnoRia.JunctionManager.Controls
{
    /// <summary>
    /// Interaction logic for EditJunctionView.xaml
    /// </summary>
    public partial class EditJunctionView
    {
        public EditJunctionView()
        {
            InitializeComponent();
            Junction.Focus();
        }
    }
}
