/*
 * Drives the login screen: the view binds Email, RememberMe and the error text, and LoginCommand
 * passes in the password box so Login can read its text. Login and GetSettings both hand the
 * current DpSettings to DataManager.Login and, on success, raise LoginEvent or DashboardEvent with
 * those settings, so both events need subscribers before either method runs. GetSettings is the
 * remember-me path, signing in with stored credentials without user input.
 */
using NorneFen.BusinessObjects;
using Prism.Commands;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CalbeTra.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public delegate void LoginEventAction(DpSettings setting);
        /// <summary>
        /// Raised after a successful manual login when FirstLogin is zero or unset;
        /// SecondOnboardingViewModel sets FirstLogin to 1 when it saves, so later logins raise
        /// DashboardEvent instead.
        /// </summary>
        public event LoginEventAction LoginEvent;

        public delegate void DashboardEventAction(DpSettings settings);
        public event DashboardEventAction DashboardEvent;

        public MainViewModel()
        {}

        #region Commands

        public DelegateCommand<object> LoginCommand
        {
            get
            {
                // A new command is built on each read of the property; its parameter must be a
                // PasswordBox, or the cast in Login throws.
                return new DelegateCommand<object>(x => Login(x));
            }
        }

        #endregion

        #region Private Members

        private bool isAnimated;
        private bool rememberMe;
        private string email;
        private string password;
        private string loginErrorMessage;
        private bool loginErrorVisibility;
        public DpSettings settings;

        #endregion

        #region Binding Properties
        public bool IsAnimated
        {
            get { return isAnimated; }
            set
            {
                SetProperty(ref isAnimated, value);
            }
        }

        public string LoginErrorMessage
        {
            get { return loginErrorMessage; }
            set
            {
                SetProperty(ref loginErrorMessage, value);

                // Keeps the error banner in step with the text: null or empty hides it, anything
                // else shows it.
                LoginErrorVisibility = !string.IsNullOrEmpty(value);
            }
        }

        public bool LoginErrorVisibility
        {
            get { return loginErrorVisibility; }
            set
            {
                SetProperty(ref loginErrorVisibility, value);
            }
        }

        public bool RememberMe
        {
            get { return rememberMe; }
            set { SetProperty(ref rememberMe, value); }
        }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }
        #endregion

        #region Methods

        private void Login(object passwordBox)
        {
            if (settings == null)
                settings = DataManager.GetSettings();

            var result = DataManager.Login(Email, ((PasswordBox)passwordBox).Password, RememberMe, settings);
            // Settings are read again after the call, and this fresh copy decides the branch and
            // is what the events receive; if it is null, an empty result reaches the last branch
            // and only clears the error message.
            settings = DataManager.GetSettings();
            if (result == string.Empty && settings != null)
            {
                if (settings.FirstLogin.GetValueOrDefault() == 0)
                {
                    LoginEvent.Invoke(settings);
                }
                else
                {
                    DashboardEvent.Invoke(settings);
                }
            }
            else if (result == "500")
            {
                // The codes "500" and "400" become fixed messages; any other non-empty result is
                // shown exactly as returned.
                LoginErrorMessage = "Neuspesno logovanje.";
            }
            else if (result == "400")
            {
                LoginErrorMessage = "Interna greska!";
            }
            else
            {
                LoginErrorMessage = result;
            }
        }

        public void GetSettings()
        {
            settings = DataManager.GetSettings();
            if (settings != null)
            {
                if (settings.RememberUser == 1)
                {
                    // The stored password is deciphered with a key derived from the stored user
                    // name before it is passed to DataManager.Login.
                    var key = Helpers.CeasarCipher.MakeKeyFromUserName(settings.Username);

                    var result = DataManager.Login(settings.Username, Helpers.CeasarCipher.Decipher(settings.Password, key), true, settings);

                    // Unlike Login, success here goes straight to DashboardEvent without checking
                    // FirstLogin, and a failure result is shown as is, without the code mapping.
                    if (result == string.Empty)
                    {
                        DashboardEvent.Invoke(settings);
                    }
                    else
                    {
                        LoginErrorMessage = result;
                    }
                }
            }
        }
        #endregion
    }
}
