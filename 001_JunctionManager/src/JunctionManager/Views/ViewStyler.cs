using System.Windows;
using MahApps.Metro;

namespace MelnoRia.JunctionManager.Views
{
    public static class ViewStyler
    {
        /// <summary>
        /// Gives the window the accent and theme of the application.
        /// </summary>
        public static void OnLoad(Window window)
        {
            var style = ThemeManager.DetectAppStyle(Application.Current);
            ThemeManager.ChangeAppStyle(window, style.Item2, style.Item1);
        }
    }
}
