/*
 * Switches the window's content between the login, onboarding and dashboard views as their view
 * models raise events, and opens the dashboard's dialogs as modal windows owned by this one.
 */
using System.Windows;
using CalbeTra.ViewModels;
using NorneFen.BusinessObjects;

namespace CalbeTra.Views
{
    /// <summary>
    /// Opens on the login view; shows the onboarding on LoginEvent and the dashboard on DashboardEvent.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var login = new MainViewModel();
            login.LoginEvent += ShowOnboarding;
            login.DashboardEvent += ShowDashboard;
            Content = new LoginView { DataContext = login };
            // A remembered user is logged in at once.
            login.GetSettings();
        }

        private void ShowOnboarding(DpSettings settings)
        {
            var onboarding = new SecondOnboardingViewModel(settings);
            // The onboarding's event carries no settings, so the dashboard gets the settings the
            // onboarding was given.
            onboarding.DashboardEvent += () => ShowDashboard(settings);
            Content = new OnboardingView { DataContext = onboarding };
        }

        private void ShowDashboard(DpSettings settings)
        {
            var dashboard = new DashboardViewModel(settings);
            dashboard.OpenDialogEvent += OpenDialog;
            Content = new DashboardView { DataContext = dashboard };
        }

        private void OpenDialog(BaseViewModel viewModel)
        {
            // Any view model other than the two named gets a settings window built in code around
            // a SettingsView.
            Window window = viewModel switch
            {
                RejectionReasonViewModel => new RejectionReasonWindow(),
                StatusLogViewModel => new StatusLogWindow(),
                _ => new Window { Title = "Podesavanja", Width = 700, Height = 560, Content = new SettingsView() }
            };
            if (viewModel is RejectionReasonViewModel rejection)
            {
                // Only the rejection dialog's view model is wired to close its window.
                rejection.CloseWindowEvent += window.Close;
            }
            window.DataContext = viewModel;
            window.Owner = this;
            // ShowDialog blocks until the dialog closes.
            window.ShowDialog();
        }
    }
}
