/*
 * Collects why an incoming document is rejected, choosing one of four fixed reasons or free text
 * under Reason5, and passes the chosen text to the dashboard's RejectDeleteIncomingDocument before
 * asking the view to close. Reason1, Reason2 and Reason5 clear one another when set, while Reason3
 * and Reason4 are plain flags outside that exclusion.
 */
using CalbeTra.Helpers;
using CalbeTra.Resources;
using Prism.Commands;
using System.Windows;

namespace CalbeTra.ViewModels
{
    public class RejectionReasonViewModel : BaseViewModel
    {
        public delegate void CloseWindowEventAction();
        public event CloseWindowEventAction CloseWindowEvent;

        public RejectionReasonViewModel(BusinessLogic.Models.DocumentModel document)
        {
            Document = document;
        }

        #region Binding Properties
        public string Reason
        {
            get
            {
                return reason;
            }
            set
            {
                SetProperty(ref reason, value);
            }
        }


        public BusinessLogic.Models.DocumentModel Document { get; set; }



        public bool Reason1
        {
            get
            {
                return reason1;
            }
            set
            {
                SetProperty(ref reason1, value);
                // Selecting this option clears the other two exclusive options by writing their
                // fields directly, and wipes any free text typed for Reason5.
                if (value)
                {
                    reason2 = false;
                    reason5 = false;
                    Reason = null;
                }
            }
        }

        public bool Reason2
        {
            get
            {
                return reason2;
            }
            set
            {
                SetProperty(ref reason2, value);
                if (value)
                {
                    reason1 = false;
                    reason5 = false;
                    Reason = null;
                }
            }
        }

        /// <summary>
        /// Auto-properties: the exclusive options never clear them, and they are not routed through
        /// SetProperty.
        /// </summary>
        public bool Reason3
        {
            get; set;
        }

        public bool Reason4
        {
            get; set;
        }

        public bool Reason5
        {
            get
            {
                return reason5;
            }
            set
            {
                SetProperty(ref reason5, value);
                // Unlike the other exclusive options, this one keeps Reason, since that text is
                // its value.
                if (value)
                {
                    reason1 = false;
                    reason2 = false;
                }
            }
        }
        #endregion

        #region Commands

        public DelegateCommand SubmitCommand
        {
            get
            {
                return new DelegateCommand(() => Submit());
            }
        }

        #region Private Members
        private string reason;
        private bool reason1;
        private bool reason2;
        private bool reason5;
        #endregion

        #region Methods
        private void Submit()
        {
            // Blocks submission when nothing is ticked, or when Reason5 is ticked with empty text;
            // for example, only Reason5 ticked with Reason null shows the mandatory message and
            // returns.
            if ((Reason5 && string.IsNullOrEmpty(Reason)) || !(Reason1 || Reason2 || Reason3 || Reason4 || Reason5))
            {
                MessageBox.Show(Message.MandatoryReason);
                return;
            }

            // Each later check overwrites the earlier one, so when several are ticked the last one
            // wins: Reason1 and Reason3 together give Strings.Reason3, and Reason5 beats them all.
            var reason = string.Empty;

            if (Reason1)
            {
                reason = Strings.Reason1;
            }
            if (Reason2)
            {
                reason = Strings.Reason2;
            }

            if (Reason3)
            {
                reason = Strings.Reason3;
            }

            if (Reason4)
            {
                reason = Strings.Reason4;
            }

            if (Reason5)
            {
                reason = Reason;
            }
            // Goes through the static DashboardViewModel.DBViewModel instance; CloseWindowEvent
            // must have a subscriber by this point.
            DashboardViewModel.DBViewModel.RejectDeleteIncomingDocument(reason);
            CloseWindowEvent.Invoke();
        }
        #endregion

        #endregion
    }
}
