namespace MelnoRia.JunctionManager.Controls
{
    /// <summary>
    /// Interaction logic for EditJunctionBindingView.xaml
    /// </summary>
    public partial class EditJunctionBindingView
    {
        public EditJunctionBindingView()
        {
            InitializeComponent();
            Alias.Focus();
        }
    }
}
