/*
 * Edits the stored application settings: a DpSettings object is loaded, its fields are copied into
 * bindable properties, and each property setter writes its value back, so edits flow into that
 * object. Assigning Settings triggers the copy through SetSettings; saving hands the object to
 * DataManager.SaveSetting and reports the outcome in a message box. The format radio buttons and
 * the "other" file dialog behave as on the onboarding screen.
 */
using NorneFen.BusinessObjects;
using CalbeTra.Resources;
using Prism.Commands;
using System.Windows;
using System.Windows.Forms;
using Message = CalbeTra.Resources.Message;

namespace CalbeTra.ViewModels
{
    public class SettingsViewModel : BaseViewModel
    {
        public SettingsViewModel(DpSettings dpSettings)
        {
            // The passed object is loaded first and then replaced by DataManager.GetSettings();
            // each non-null assignment runs SetSettings, so the form ends up showing the stored
            // copy.
            Settings = dpSettings;
            Settings = DataManager.GetSettings();
        }

        #region Commands

        public DelegateCommand<string> RadioCommand
        {
            get
            {
                // Rebuilt on each read; the parameter is the format key of the clicked radio
                // button.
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

        #region Private Members
        private bool autoSendToSef;
        private bool autoConvert;
        private string inputPath;
        private string outputPath;
        private string sefKey;
        private bool autoConvertIncoming;
        private string outgoingLocation;
        private string incomingLocation;
        private string format;
        private bool isTxtChecked;
        private bool isXmlChecked;
        private bool isCsvChecked;
        private bool isOtherChecked;
        private DpSettings settings;
        #endregion

        #region Methods
        private void SetSelectedFormat(string format)
        {
            if (format == "other")
            {
                // For "other" a file dialog opens and, on OK, an upload message is shown; Format
                // becomes "other" even if the dialog is cancelled.
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        System.Windows.Forms.MessageBox.Show(Message.OtherFormatUploadMessage);
                    }
                }
            }
            Format = format;
        }

        private void SetSettings()
        {
            if (Settings != null)
            {
                // Each assignment below also writes its value back into Settings through its
                // setter, which here stores the same value again.
                SefKey = Settings.SefKey;
                InputPath = Settings.InputPath;
                OutputPath = Settings.OutputPath;
                IncomingLocation = Settings.IncomingLocation;
                OutgoingLocation = Settings.OutgoingLocation;
                // Integer flags read as true only when they equal 1; any other value gives false.
                AutoConvert = Settings.AutoConvert == 1;
                AutoConvertIncoming = Settings.AutoConvertIncoming == 1;
                AutoSendToSef = Settings.AutoSendToSEF == 1;
                // Format is set from DocFormat, then the four flags are set, and the matching one
                // sets Format again to the same value. For example, "txt" leaves Csv, Other and
                // Xml false and Txt true. A value outside the four leaves every flag false and
                // Format as stored.
                Format = Settings.DocFormat;
                IsCsvChecked = Format == "csv";
                IsOtherChecked = Format == "other";
                IsTxtChecked = Format == "txt";
                IsXmlChecked = Format == "xml";
            }
        }

        private void SaveCommandExecute()
        {
            // True shows the saved notice, false the not-saved notice.
            var result = DataManager.SaveSetting(Settings);

            if (result)
            {
                System.Windows.Forms.MessageBox.Show(Message.SettingsSaved, "Info");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Message.SettingsNotSaved, "Greška");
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
                // SetSettings runs only for a non-null object; with null, the bound properties
                // keep their previous values.
                if (settings != null)
                {
                    SetSettings();
                }
            }
        }

        public bool AutoSendToSef
        {
            get { return autoSendToSef; }
            set
            {
                SetProperty(ref autoSendToSef, value);
                // Stored as 1 or 0; AutoConvert and AutoConvertIncoming use the same mapping.
                Settings.AutoSendToSEF = AutoSendToSef ? 1 : 0;
            }
        }

        public bool AutoConvert
        {
            get { return autoConvert; }
            set
            {
                SetProperty(ref autoConvert, value);
                Settings.AutoConvert = AutoConvert ? 1 : 0;
            }
        }

        public string InputPath
        {
            get { return inputPath; }
            set
            {
                SetProperty(ref inputPath, value);
                // The path and key setters copy their text into Settings unchanged.
                Settings.InputPath = InputPath;
            }
        }

        public string OutputPath
        {
            get { return outputPath; }
            set
            {
                SetProperty(ref outputPath, value);
                Settings.OutputPath = OutputPath;
            }
        }

        public string SefKey
        {
            get { return sefKey; }
            set
            {
                SetProperty(ref sefKey, value);
                Settings.SefKey = SefKey;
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
                Settings.AutoConvertIncoming = AutoConvertIncoming ? 1 : 0;
            }
        }

        public bool IsTxtChecked
        {
            get { return isTxtChecked; }
            set
            {
                SetProperty(ref isTxtChecked, value);
                // Only a true value sets Format; unticking leaves it as it was.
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
                // These write the same IncomingLocation and OutgoingLocation fields of Settings
                // that the onboarding screen fills.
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
