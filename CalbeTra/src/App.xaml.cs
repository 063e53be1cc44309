/*
 * Shows the main window on startup and, on exit, stops the engine through the shared DataManager
 * before the base exit handling runs.
 */
using System.Windows;
using CalbeTra.ViewModels;
using CalbeTra.Views;

namespace CalbeTra
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            BaseViewModel.DataManager.StopEngine();
            base.OnExit(e);
        }
    }
}
