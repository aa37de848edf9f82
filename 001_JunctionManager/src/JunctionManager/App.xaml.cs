using System.Windows.Media.Animation;

namespace MelnoRia.JunctionManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
