/*
 * Runs the onboarding step where a first-time user picks the document format and folders, writing
 * each choice straight into the shared DpSettings. Every bound setter mirrors its value into
 * Settings, so Settings must be assigned before any of them runs, and the constructor seeds its
 * defaults in that order. Saving marks FirstLogin as done, persists the settings through
 * DataManager and raises DashboardEvent on success.
 */
using NorneFen.BusinessObjects;
using CalbeTra.Resources;
using Prism.Commands;
using System.Windows;

namespace CalbeTra.ViewModels
{
    public class SecondOnboardingViewModel : BaseViewModel
    {
        public delegate void DashboardEventAction();
        public event DashboardEventAction DashboardEvent;

        #region Commands

        public DelegateCommand<string> RadioCommand
        {
            get
            {
                // Radio buttons pass a format key such as "csv"; the command object is rebuilt on
                // each read.
                return new DelegateCommand<string>(format => SetSelectedFormat(format));
            }
        }

        public DelegateCommand SaveCommand
        {
            get
            {
                return new DelegateCommand(() => SaveCommandExecute());
            }
        }
        #endregion

        public SecondOnboardingViewModel(DpSettings settings)
        {
            Settings = settings;
            // OutConvertedFolder and UBLInDefaultPath are copied into OutgoingLocation and
            // IncomingLocation through the setters below, which write them back into Settings.
            OutgoingLocation = Settings.OutConvertedFolder;
            IncomingLocation = Settings.UBLInDefaultPath;
            // Ticking XML through its setter also sets Format, so DocFormat starts as "xml";
            // AutoConvertIncoming likewise stores 1.
            IsXmlChecked = true;
            AutoConvertIncoming = true;
        }

        #region Private Members

        private DpSettings settings;
        private bool autoConvertIncoming;
        private string outgoingLocation;
        private string incomingLocation;
        private string format;
        private bool isTxtChecked;
        private bool isXmlChecked;
        private bool isCsvChecked;
        private bool isOtherChecked;
        #endregion

        #region Methods
        private void SetSelectedFormat(string format)
        {
            // For "other" a file dialog is shown and, on OK, a message follows; Format becomes
            // "other" whether or not the dialog was confirmed.
            if (format == "other")
            {
                using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
                {
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        System.Windows.Forms.MessageBox.Show(Message.OtherFormatUploadMessage);
                    }
                }
            }
            Format = format;
        }

        private void SaveCommandExecute()
        {
            // Set before saving so that, once stored, later manual logins in MainViewModel go to
            // the dashboard rather than back to onboarding.
            Settings.FirstLogin = 1;
            // Settings that could not be saved keep the onboarding open; SaveSetting logs why.
            if (DataManager.SaveSetting(Settings))
            {
                DashboardEvent.Invoke();
            }
        }
        #endregion

        #region Binding Properties
        public DpSettings Settings
        {
            get { return settings; }
            set
            {
                SetProperty(ref settings, value);
            }
        }

        public string Format
        {
            get { return format; }
            set
            {
                SetProperty(ref format, value);
                Settings.DocFormat = Format;
            }
        }

        public bool AutoConvertIncoming
        {
            get { return autoConvertIncoming; }
            set
            {
                SetProperty(ref autoConvertIncoming, value);
                // Stored as 1 for true and 0 for false.
                Settings.AutoConvertIncoming = AutoConvertIncoming ? 1 : 0;
            }
        }

        public bool IsTxtChecked
        {
            get { return isTxtChecked; }
            set
            {
                SetProperty(ref isTxtChecked, value);
                // Only a true value changes Format; unticking leaves the previous format in place.
                if (value)
                {
                    Format = "txt";
                }
            }
        }

        public bool IsXmlChecked
        {
            get { return isXmlChecked; }
            set
            {
                SetProperty(ref isXmlChecked, value);
                if (value)
                {
                    Format = "xml";
                }
            }
        }

        public bool IsCsvChecked
        {
            get { return isCsvChecked; }
            set
            {
                SetProperty(ref isCsvChecked, value);
                if (value)
                {
                    Format = "csv";
                }
            }
        }

        public bool IsOtherChecked
        {
            get { return isOtherChecked; }
            set
            {
                SetProperty(ref isOtherChecked, value);
                if (value)
                {
                    Format = "other";
                }
            }
        }
        public string OutgoingLocation
        {
            get { return outgoingLocation; }
            set
            {
                SetProperty(ref outgoingLocation, value);
                Settings.OutgoingLocation = value;
            }
        }

        public string IncomingLocation
        {
            get { return incomingLocation; }
            set
            {
                SetProperty(ref incomingLocation, value);
                Settings.IncomingLocation = value;
            }
        }

        #endregion
    }
}
