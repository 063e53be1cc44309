/*
 * Backs the dashboard: it keeps the full outgoing and incoming lists from DataManager, shows the
 * filtered lists, and runs actions through DataManager, putting each answer in Message. Creating
 * it registers it as the static DBViewModel, subscribes LoadDocuments to DocumentsChanged, starts
 * the engine and loads both lists. Reject and Decline wait until the rejection-reason dialog calls
 * back with a reason; every other action runs at once, and the lists are reloaded afterwards.
 */
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Helpers;
using CalbeTra.Integration;
using NorneFen.BusinessObjects;
using Prism.Commands;

namespace CalbeTra.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        public delegate void OpenDialogAction(BaseViewModel viewModel);
        /// <summary>Asks the view to open a window for a RejectionReasonViewModel, StatusLogViewModel or SettingsViewModel.</summary>
        public event OpenDialogAction OpenDialogEvent;

        /// <summary>The open dashboard, reached by the rejection-reason dialog.</summary>
        public static DashboardViewModel DBViewModel { get; set; }

        public DashboardViewModel(DpSettings settings)
        {
            DBViewModel = this;
            Settings = settings;
            OutgoingActions = Collections.GetOutgoingActions();
            IncomingActions = Collections.GetIncomingActions();
            DocumentTypes = Collections.GetDocumentTypes();
            SearchType = DocumentTypes[0];
            // Subscribed before the engine starts, so database writes the engine makes after it
            // starts reload the lists.
            DataManager.DocumentsChanged += LoadDocuments;
            DataManager.StartEngine(settings);
            LoadDocuments();
        }

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new command object.
        /// </summary>
        public DelegateCommand SearchCommand
        {
            get { return new DelegateCommand(() => ShowDocuments()); }
        }

        public DelegateCommand RunOutgoingActionCommand
        {
            // The full list is passed rather than the filtered one, so selected documents hidden
            // by the search are acted on too.
            get { return new DelegateCommand(() => RunAction(SelectedOutgoingAction, allOutgoing)); }
        }

        public DelegateCommand RunIncomingActionCommand
        {
            get { return new DelegateCommand(() => RunAction(SelectedIncomingAction, allIncoming)); }
        }

        public DelegateCommand<DocumentModel> StatusLogCommand
        {
            // Loads the audit rows of the given document and asks the view to show them.
            get { return new DelegateCommand<DocumentModel>(document => OpenDialogEvent?.Invoke(new StatusLogViewModel(DataManager.GetAuditLog(document)))); }
        }

        public DelegateCommand SettingsCommand
        {
            get { return new DelegateCommand(() => OpenDialogEvent?.Invoke(new SettingsViewModel(Settings))); }
        }

        public DelegateCommand FetchIncomingCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The fetch's result text is shown, and both lists are reloaded even after a
                    // failure.
                    Message = DataManager.FetchIncoming();
                    LoadDocuments();
                });
            }
        }

        #endregion

        #region Private Members
        private List<DocumentModel> allOutgoing = new();
        private List<DocumentModel> allIncoming = new();
        private List<DocumentModel> outgoingDocuments;
        private List<DocumentModel> incomingDocuments;
        /// <summary>
        /// The documents selected when a reject or decline dialog opened, kept until
        /// RejectDeleteIncomingDocument uses and clears them.
        /// </summary>
        private List<DocumentModel> pendingRejection = new();
        private string message;
        private string searchNumber;
        private string searchType;
        private string searchSenderOrReceiver;
        private DateTime? dateFrom;
        private DateTime? dateTo;
        #endregion

        #region Methods

        /// <summary>
        /// Reads both tables again and applies the current search to them.
        /// </summary>
        public void LoadDocuments()
        {
            allOutgoing = DataManager.GetDocuments(true);
            allIncoming = DataManager.GetDocuments(false);
            ShowDocuments();
        }

        /// <summary>
        /// Builds one filter from the search fields and applies it to both lists; SearchType "Svi"
        /// gives no type filter.
        /// </summary>
        private void ShowDocuments()
        {
            var search = new DocumentSearch
            {
                DocumentNumber = SearchNumber,
                Type = DataManager.DocumentTypeOf(SearchType),
                SenderOrReceiver = SearchSenderOrReceiver,
                DateFrom = DateFrom,
                DateTo = DateTo
            };
            OutgoingDocuments = DataManager.Search(allOutgoing, search);
            IncomingDocuments = DataManager.Search(allIncoming, search);
        }

        private void RunAction(ActionModel action, List<DocumentModel> documents)
        {
            // Nothing happens while no action is chosen.
            if (action == null)
            {
                return;
            }
            var selected = documents.Where(d => d.IsSelected).ToList();
            // With nothing selected, a reject goes straight to DataManager, which answers that
            // there is nothing to update.
            if (selected.Count > 0 && (action.Action == ActionType.Reject || action.Action == ActionType.Decline))
            {
                pendingRejection = selected;
                // The dialog gets only the first selected document, while the reason applies to
                // all of them.
                var dialog = new RejectionReasonViewModel(selected[0]);
                OpenDialogEvent?.Invoke(dialog);
                return;
            }
            // All documents are passed, and DataManager picks the selected ones.
            Message = DataManager.RunAction(action.Action, documents);
            LoadDocuments();
        }

        /// <summary>Called by the rejection-reason dialog with the reason chosen for the documents it was opened for.</summary>
        public void RejectDeleteIncomingDocument(string reason)
        {
            // Uses the documents saved when the dialog opened, then clears them, so a second call
            // acts on none.
            Message = DataManager.RejectOrCancel(pendingRejection, reason);
            pendingRejection = new();
            LoadDocuments();
        }

        #endregion

        #region Binding Properties
        public DpSettings Settings { get; }
        public List<ActionModel> OutgoingActions { get; }
        public List<ActionModel> IncomingActions { get; }
        public List<string> DocumentTypes { get; }
        public ActionModel SelectedOutgoingAction { get; set; }
        public ActionModel SelectedIncomingAction { get; set; }

        public List<DocumentModel> OutgoingDocuments
        {
            get { return outgoingDocuments; }
            set { SetProperty(ref outgoingDocuments, value); }
        }

        public List<DocumentModel> IncomingDocuments
        {
            get { return incomingDocuments; }
            set { SetProperty(ref incomingDocuments, value); }
        }

        public string Message
        {
            get { return message; }
            set { SetProperty(ref message, value); }
        }

        public string SearchNumber
        {
            get { return searchNumber; }
            set { SetProperty(ref searchNumber, value); }
        }

        public string SearchType
        {
            get { return searchType; }
            set { SetProperty(ref searchType, value); }
        }

        public string SearchSenderOrReceiver
        {
            get { return searchSenderOrReceiver; }
            set { SetProperty(ref searchSenderOrReceiver, value); }
        }

        public DateTime? DateFrom
        {
            get { return dateFrom; }
            set { SetProperty(ref dateFrom, value); }
        }

        public DateTime? DateTo
        {
            get { return dateTo; }
            set { SetProperty(ref dateTo, value); }
        }
        #endregion
    }
}
