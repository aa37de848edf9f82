/*
 * Starts the Caliburn.Micro application. Every request for the window manager gets the single
 * shared instance, and any other service is created fresh through its parameterless constructor.
 * At startup the main view model's window is shown.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using MelnoRia.JunctionManager.ViewModels;

namespace MelnoRia.JunctionManager
{
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly IWindowManager _windowManager = new WindowManager();

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override object GetInstance(Type service, string key)
        {
            return service == typeof(IWindowManager) ? _windowManager : Activator.CreateInstance(service);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<MainViewModel>();
        }
    }
}
