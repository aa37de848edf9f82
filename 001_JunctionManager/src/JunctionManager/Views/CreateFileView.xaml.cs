/*
 * Dialog that asks for a file name. Clicking OK hands the typed text to OnCompleted subscribers
 * and then closes the window.
 */
using System;
using System.Windows;
using MelnoRia.JunctionManager.Core;

namespace MelnoRia.JunctionManager.Views
{
    /// <summary>
    /// Interaction logic for CreateFileView.xaml
    /// </summary>
    public partial class CreateFileView
    {
        public event Action<string> OnCompleted;

        public CreateFileView()
        {
            InitializeComponent();
            FileName.Focus();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            OnCompleted.SafeInvoke(FileName.Text);
            Close();
        }
    }
}
