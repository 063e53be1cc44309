/*
 * Sits between the view models and the engine's control board and database: it reads and saves the
 * settings, checks a login through TokenHandler against the board's Edoks server, starts and stops
 * the board, and runs the dashboard's document operations against SEF, Edoks and the local files.
 * The database manager is created on first use of Db and reused after that. Most operations catch
 * exceptions, log them and answer a message string or false instead of throwing. Configure links
 * every database write of the board to DocumentsChanged, which the dashboard uses to reload its
 * lists.
 */
using System.IO;
using System.Net.Mail;
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Helpers;
using CalbeTra.Integration;
using CalbeTra.Resources;
using NorneFen;
using NorneFen.BusinessObjects;
using NorneFen.Utils;

namespace CalbeTra.BusinessLogic
{
    /// <summary>
    /// The program's logic over the engine: settings, login, the engine's start and the dashboard's
    /// operations, each answering the text to show. It names no WPF or WinForms type.
    /// </summary>
    public class DataManager
    {
        /// <summary>Formats of the plain files, as ConvertFromUbl numbers them, in the onboarding's order.</summary>
        private static readonly string[] Formats = { "txt", "xml", "csv", "other" };

        private DpDbManager db;
        /// <summary>
        /// True from StartEngine until StopEngine; it keeps the board from being started twice and
        /// lets SaveSetting pass settings only to a running board.
        /// </summary>
        private bool engineStarted;

        public DpControlBoard ControlBoard { get; } = new DpControlBoard();
        public FileManager FileManager { get; } = new FileManager();
        public LoggingManager Log { get; } = new LoggingManager();

        /// <summary>Raised when the engine writes a document or an audit row.</summary>
        public event Action DocumentsChanged;

        /// <summary>
        /// Creates and initializes the manager on the first access; every later access returns that
        /// same instance.
        /// </summary>
        private DpDbManager Db
        {
            get
            {
                if (db == null)
                {
                    db = new DpDbManager();
                    db.Initialize();
                }
                return db;
            }
        }

        /// <summary>
        /// Returns the first stored Settings row's payload, or null when the table is empty, which
        /// Login then treats as a first login.
        /// </summary>
        public DpSettings GetSettings()
        {
            return ((Settings)Db.SelectList("Settings").FirstOrDefault())?.setting;
        }

        /// <summary>
        /// Checks the input, builds default settings on a first login, gets an app id if none is
        /// saved, checks or renews the token, then stores the settings; answers an empty string on
        /// success, otherwise the text to show.
        /// </summary>
        public string Login(string email, string password, bool rememberMe, DpSettings settings)
        {
            // The parsed address must equal the input exactly, so input that MailAddress reads as
            // a different address, such as one with a display name, is refused.
            if (string.IsNullOrEmpty(email) || !MailAddress.TryCreate(email, out var address) || address.Address != email)
            {
                return Message.InvalidEmailFormat;
            }
            // Passwords shorter than six characters are refused before any network call.
            if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                return Message.InvalidPasswordLength;
            }
            try
            {
                // Null settings means no row exists yet; isNew later chooses between Insert and
                // Update.
                bool isNew = settings == null;
                if (isNew)
                {
                    // The folders come from FileManager's defaults; the incoming UBL folder serves
                    // as both InputPath and UBLInDefaultPath.
                    var paths = FileManager.GetDefaultPaths();
                    settings = new DpSettings
                    {
                        OutputPath = paths["OutgoingFilesFolder"],
                        ProcessedFolder = paths["ProcessingFilesFolder"],
                        OutConvertedFolder = paths["ConvertedFilesFolder"],
                        PdfFolder = paths["PDFFilesFolder"],
                        OutSentFolder = paths["SuccFilesFolder"],
                        OutNotSendFolder = paths["ErrorFilesFolder"],
                        InputPath = paths["IncomingUBLFilesFolder"],
                        UBLInDefaultPath = paths["IncomingUBLFilesFolder"],
                        UserInDefaultPath = paths["IncomingConvertedFilesFolder"],
                        FirstLogin = 0
                    };
                }
                string osVersion = Environment.OSVersion.VersionString;
                // The app id is requested only while the settings hold none; GetAppId leaves it in
                // the static DpEdoksHandler.appId, which is read right after.
                if (string.IsNullOrEmpty(settings.AppId))
                {
                    new DpEdoksHandler(ControlBoard.EdoksServer).GetAppId(osVersion, Environment.MachineName);
                    settings.AppId = DpEdoksHandler.appId;
                }
                // The password is kept only in enciphered form, with a key made from the e-mail,
                // so the check below compares enciphered values.
                string enciphered = Helpers.CeasarCipher.Encipher(password, Helpers.CeasarCipher.MakeKeyFromUserName(email));
                // A saved token is reused only for the same user with the same password.
                string savedToken = settings.Username == email && settings.Password == enciphered ? settings.Token : null;
                // The tuple's Item1 tells success, Item2 holds the token to save and Item3 the
                // message shown on failure.
                var result = new TokenHandler().CheckToken(email, password, ControlBoard.EdoksServer, savedToken, settings.AppId, osVersion, Environment.MachineName);
                if (!result.Item1)
                {
                    return result.Item3;
                }
                // These fields are set on the caller's own object, so the caller sees them even if
                // the save below throws.
                settings.Username = email;
                settings.Password = enciphered;
                settings.RememberUser = rememberMe ? 1 : 0;
                settings.Token = result.Item2;
                var row = new Settings(settings);
                if (isNew)
                {
                    // The row's id after Insert is copied into SettingId.
                    Db.Insert(row);
                    settings.SettingId = row.id;
                }
                else
                {
                    Db.Update(row);
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                Log.Log(GetType().ToString(), "Login", e.Message, LogType.Error);
                return e.Message;
            }
        }

        /// <summary>Saves the settings and hands them to the running engine.</summary>
        public bool SaveSetting(DpSettings settings)
        {
            // The row is written first; only when that succeeds and the board is running are the
            // settings handed to it, and any exception is logged and answered with false.
            try
            {
                Db.Update(new Settings(settings));
                if (engineStarted)
                {
                    Configure(settings);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Log(GetType().ToString(), "SaveSetting", e.Message, LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// The board is configured on every call but started only once, so a second call only
        /// reconfigures it.
        /// </summary>
        public void StartEngine(DpSettings settings)
        {
            Configure(settings);
            if (!engineStarted)
            {
                ControlBoard.Start();
                engineStarted = true;
            }
        }

        /// <summary>Stops the board's own loop, then the engine's units and its database.</summary>
        public void StopEngine()
        {
            // Does nothing when the engine never started, so App.OnExit can call it in every case.
            if (engineStarted)
            {
                ControlBoard.Stop();
                ControlBoard.ShutDown();
                engineStarted = false;
            }
        }

        /// <summary>
        /// Applies the settings and ties each database operation of the board's own manager to
        /// DocumentsChanged.
        /// </summary>
        private void Configure(DpSettings settings)
        {
            ControlBoard.SetConfig(settings);
            ControlBoard.dpDbManager.OnDbOperation += (entity, operation) => DocumentsChanged?.Invoke();
        }

        /// <summary>
        /// Turns each row of the outgoing or incoming table into a DocumentModel, using the current
        /// settings; a row without an id gets id 0.
        /// </summary>
        public List<DocumentModel> GetDocuments(bool outgoing)
        {
            lock (Db)
            {
                return Db.SelectList(outgoing ? "OdlazniDokumentUBL" : "DolazniDokumentUBL")
                    .Select(e => FileManager.DocumentCreate(Dokument(e), outgoing, e.id.GetValueOrDefault(), DpControlBoard.Settings))
                    .ToList();
            }
        }

        /// <summary>
        /// A criterion left empty or null matches every document; number and sender or receiver
        /// match as case-insensitive substrings, and both dates are cut to midnight. For example
        /// DateTo of 5 March 14:30 becomes 5 March 00:00, so a document whose Date is 5 March at
        /// noon is left out.
        /// </summary>
        public List<DocumentModel> Search(List<DocumentModel> documents, DocumentSearch search)
        {
            return documents.Where(d =>
                (string.IsNullOrEmpty(search.DocumentNumber) || (d.DocumentNumber ?? "").Contains(search.DocumentNumber, StringComparison.OrdinalIgnoreCase))
                && (search.Type == null || d.Type == search.Type)
                && (string.IsNullOrEmpty(search.SenderOrReceiver) || (d.SenderOrReceiver ?? "").Contains(search.SenderOrReceiver, StringComparison.OrdinalIgnoreCase))
                && (search.DateFrom == null || d.Date >= search.DateFrom.Value.Date)
                && (search.DateTo == null || d.Date <= search.DateTo.Value.Date)).ToList();
        }

        /// <summary>"Svi", the first of Collections.GetDocumentTypes, is every type; the others follow DocType's order.</summary>
        public DocType? DocumentTypeOf(string name)
        {
            // IndexOf gives -1 for an unknown name and 0 for "Svi", and both mean no type filter;
            // index 2 maps to the second DocType value.
            int index = Collections.GetDocumentTypes().IndexOf(name);
            return index > 0 ? Enum.GetValues<DocType>()[index - 1] : null;
        }

        /// <summary>Runs an action on the selected documents; Reject and Decline go through RejectOrCancel.</summary>
        public string RunAction(ActionType action, List<DocumentModel> documents)
        {
            // Only documents marked IsSelected are acted on.
            var selected = documents.Where(d => d.IsSelected).ToList();
            if (selected.Count == 0)
            {
                return Message.NoFilesToUpdate;
            }
            switch (action)
            {
                case ActionType.Send:
                    return Send(selected);
                case ActionType.Accept:
                    return Accept(selected);
                case ActionType.Delete:
                    return Delete(selected);
                case ActionType.SendToAccountant:
                    return SendToAccountant(selected);
                // Any action without a case of its own ends here, with an empty reason.
                default:
                    return RejectOrCancel(selected, string.Empty);
            }
        }

        /// <summary>Declines the incoming documents and cancels (else stornos) the outgoing ones on SEF.</summary>
        public string RejectOrCancel(List<DocumentModel> selected, string reason)
        {
            if (selected.Count == 0)
            {
                return Message.NoFilesToUpdate;
            }
            // Decide runs for each document in turn; a failure does not stop the rest, and the
            // numbers of the documents that succeeded are collected.
            var done = selected.Where(model => Decide(model, false, reason)).Select(model => model.DocumentNumber).ToList();
            // Success is reported only when every document succeeded; with one failure out of
            // three, only the failure message is shown, although two documents were changed.
            return done.Count == selected.Count
                ? string.Format(Message.FilesCancellationSuccess, string.Join("\r\n", done))
                : Message.FailedToCancelDocuments;
        }

        /// <summary>
        /// Reads the whole Audit table and keeps the rows for this document's id and direction;
        /// each stored tick count becomes a DateTime.
        /// </summary>
        public List<AuditModel> GetAuditLog(DocumentModel model)
        {
            // This text must match what AddAudit writes into DocumentType.
            string type = model.FileType == FileType.Outgoing ? "Outgoing" : "Incoming";
            return Db.SelectList("Audit").Select(e => ((Audit)e).audit)
                .Where(a => a.DocumentId == model.Id && a.DocumentType == type)
                .Select(a => new AuditModel { Date = a.Date.HasValue ? new DateTime(a.Date.Value) : null, StatusCode = a.StatusCode, StatusMessage = a.StatusMessage })
                .ToList();
        }

        /// <summary>Stores today's purchase invoices that are not stored yet, converted into the user's format when AutoConvertIncoming.</summary>
        public string FetchIncoming()
        {
            // The settings are read from the static DpControlBoard.Settings, not from a field of
            // this class.
            var settings = DpControlBoard.Settings;
            try
            {
                // Any answer other than 200 from the API key check stops the fetch before anything
                // is stored.
                if (ControlBoard.dpSEFHandler.CheckApiKey() != 200)
                {
                    return Message.StatusCheckErrorMessage;
                }
                // The SEF ids already stored; the Add below also keeps one list of changes from
                // storing the same invoice twice.
                var known = Db.SelectList("DolazniDokumentUBL").Select(e => Dokument(e).sefId).ToHashSet();
                // Only the changes dated today are requested.
                foreach (DpObject change in ControlBoard.dpSEFHandler.PurchaseInvoiceChanges(DateTime.Now.ToString("yyyy-MM-dd")))
                {
                    // A change with a non-numeric id, or with an id already known, is skipped.
                    if (!int.TryParse(change.GetString("PurchaseInvoiceId"), out int sefId) || !known.Add(sefId))
                    {
                        continue;
                    }
                    // A new row starts as Sent, with SEF's status text and today's date, neither
                    // deleted nor sent to the accountant.
                    var doc = new DpDokument
                    {
                        sefId = sefId,
                        fileName = "UBL " + sefId + ".xml",
                        statusCode = (int)DocStatus.Sent,
                        statusMsg = change.GetString("NewInvoiceStatus"),
                        timeStamp = DpTools.DateToInt(DateTime.Now.ToString("yyyy-MM-dd")),
                        deleted = 0,
                        sent = 0
                    };
                    // The UBL arrives as text and is written as UTF-8 bytes into the incoming UBL
                    // folder; the written path is kept as archivePath.
                    var ubl = System.Text.Encoding.UTF8.GetBytes(ControlBoard.dpSEFHandler.PurchaseInvoice(sefId.ToString(), doc));
                    doc.archivePath = ControlBoard.dpFileManager.WriteFile(ubl, ControlBoard.IncomingUBLFilesFolder, doc.fileName, doc.date);
                    doc.senderName = ControlBoard.GetSenderName(doc);
                    if (settings.AutoConvertIncoming == 1)
                    {
                        // The format number is DocFormat's position in Formats, so "csv" gives 2;
                        // a DocFormat missing from the list gives -1.
                        ControlBoard.dpEdoksHandler.ConvertFromUbl(ubl, out var converted, Array.IndexOf(Formats, settings.DocFormat), doc.fileName, out var status);
                        // The converted file is written only on status 200 with a non-empty
                        // result; otherwise the document is stored with its UBL file only.
                        if (status == 200 && converted.Length > 0)
                        {
                            doc.convertedFilePath = ControlBoard.dpFileManager.WriteFile(converted, ControlBoard.IncomingConvertedFilesFolder,
                                Path.ChangeExtension(doc.fileName, settings.DocFormat), doc.date);
                        }
                    }
                    // Each document is inserted and audited as soon as it is built, so a later
                    // exception keeps the ones already stored.
                    var row = new DolazniDokumentUBL(doc);
                    Db.Insert(row);
                    AddAudit(row);
                }
                return Strings.Success;
            }
            catch (Exception e)
            {
                Log.Log(GetType().ToString(), "FetchIncoming", e.Message, LogType.Error);
                return Message.StatusCheckErrorMessage;
            }
        }

        /// <summary>
        /// Sends each selected outgoing document that is not yet Sent; incoming and Sent ones are
        /// skipped and not counted as failures.
        /// </summary>
        private string Send(List<DocumentModel> selected)
        {
            var failed = new List<string>();
            foreach (var model in selected.Where(d => d.FileType == FileType.Outgoing && d.StatusType != DocStatus.Sent))
            {
                var row = (OdlazniDokumentUBL)Row(model);
                bool sent = false;
                try
                {
                    // Documents waiting for Edoks or with a failed conversion go to Edoks and get
                    // an audit row; the others go to SEF.
                    if (model.StatusType == DocStatus.WaitEdex || model.StatusType == DocStatus.ConversionError)
                    {
                        sent = ControlBoard.SlanjeNaEdoks(row);
                        AddAudit(row);
                    }
                    else
                    {
                        sent = ControlBoard.SlanjeNaSEF(row);
                    }
                }
                catch (Exception e)
                {
                    Log.Log(GetType().ToString(), "Send", e.Message, LogType.Error);
                }
                // A thrown exception counts as a failure, like a false answer; the document number
                // is listed, or the name when the number is null.
                if (!sent)
                {
                    failed.Add(model.DocumentNumber ?? model.Name);
                }
            }
            return failed.Count == 0 ? Strings.Success : Strings.Error + ": " + string.Join(", ", failed);
        }

        private string Accept(List<DocumentModel> selected)
        {
            // The whole batch is refused if any selected document is already approved or rejected,
            // before any SEF call.
            if (selected.Any(d => d.StatusType == DocStatus.Aproved))
            {
                return Message.InvoiceAlreadyApprovedMessage;
            }
            if (selected.Any(d => d.StatusType == DocStatus.Rejected))
            {
                return Message.InvoiceAlreadyRejectedMessage;
            }
            // Each incoming document is decided in turn, and the number accepted is compared with
            // the size of the whole selection.
            return selected.Where(d => d.FileType == FileType.Incoming).Count(d => Decide(d, true, string.Empty)) == selected.Count
                ? Strings.Success
                : Strings.Error;
        }

        /// <summary>Accepts or declines an incoming invoice, or cancels an outgoing one, on SEF; then records the new status.</summary>
        private bool Decide(DocumentModel model, bool accept, string reason)
        {
            try
            {
                var row = Row(model);
                var doc = Dokument(row);
                bool incoming = model.FileType == FileType.Incoming;
                // Incoming invoices are accepted or declined; outgoing ones are cancelled with the
                // same reason.
                var answer = incoming
                    ? ControlBoard.dpSEFHandler.AcceptRejectPurchaseInvoice(model.SefId, reason, accept)
                    : ControlBoard.dpSEFHandler.CancelSalesInvoice(model.SefId, reason);
                // A null answer, or one that carries ErrorCode, leaves the row unchanged and
                // counts as a failure.
                if (answer == null || answer.GetString("ErrorCode") != null)
                {
                    return false;
                }
                // An outgoing document becomes Cancelled whatever accept says; an incoming one
                // becomes Aproved or Rejected.
                doc.statusCode = (int)(!incoming ? DocStatus.Cancelled : accept ? DocStatus.Aproved : DocStatus.Rejected);
                doc.statusMsg = answer.GetString("Status");
                // The reason is stored whenever accept is false, so it is kept for outgoing
                // cancellations too.
                if (!accept)
                {
                    doc.rejectionReason = reason;
                }
                // The row is updated before the audit row is added, so the audit carries the new
                // status.
                Db.Update(row);
                AddAudit(row);
                return true;
            }
            catch (Exception e)
            {
                Log.Log(GetType().ToString(), "Decide", e.Message, LogType.Error);
                return false;
            }
        }

        /// <summary>
        /// Removes each document's UBL, converted and PDF files that exist, then its row; the first
        /// exception ends the loop, and the documents handled before it stay deleted.
        /// </summary>
        private string Delete(List<DocumentModel> selected)
        {
            try
            {
                foreach (var model in selected)
                {
                    var row = Row(model);
                    var doc = Dokument(row);
                    foreach (var file in new[] { doc.archivePath, doc.convertedFilePath, doc.pdfArchivePath })
                    {
                        if (file != null && File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                    Db.Delete(row);
                }
                return string.Format(Message.FilesDeleteSuccess, string.Join("\r\n", selected.Select(d => d.Name)));
            }
            catch (Exception e)
            {
                Log.Log(GetType().ToString(), "Delete", e.Message, LogType.Error);
                return Message.FailedToDeleteFiles;
            }
        }

        /// <summary>
        /// Stops at the first document whose UBL file is missing or whose mail fails and returns
        /// that message; the documents before it are already marked sent. Exceptions are not caught
        /// here.
        /// </summary>
        private string SendToAccountant(List<DocumentModel> selected)
        {
            foreach (var model in selected)
            {
                var row = Row(model);
                var doc = Dokument(row);
                if (!File.Exists(model.UBLFile))
                {
                    // The message names the other party's tax id: the receiver's for an outgoing
                    // document, the sender's for an incoming one.
                    return string.Format(Message.UBLNotFound, model.DocumentNumber, model.FileType == FileType.Outgoing ? doc.receiverTID : doc.senderTID);
                }
                var answer = ControlBoard.dpEdoksHandler.SendToAccountant(File.ReadAllBytes(model.UBLFile), Path.GetFileName(model.UBLFile), doc);
                // An empty answer means the mail was sent.
                if (answer != string.Empty)
                {
                    return answer;
                }
                doc.sent = 1;
                Db.Update(row);
            }
            return Strings.Success;
        }

        /// <summary>
        /// Reads the whole table for the document's direction and returns the row with the model's
        /// id; First throws when no row matches.
        /// </summary>
        private DpEntity Row(DocumentModel model)
        {
            return Db.SelectList(model.FileType == FileType.Outgoing ? "OdlazniDokumentUBL" : "DolazniDokumentUBL").First(e => e.id == model.Id);
        }

        /// <summary>
        /// Any row that is not outgoing is cast as incoming, so another entity type throws here.
        /// </summary>
        private static DpDokument Dokument(DpEntity row)
        {
            return row is OdlazniDokumentUBL outgoing ? outgoing.dokument : ((DolazniDokumentUBL)row).dokument;
        }

        /// <summary>An audit row for the document's new status, as the engine writes them.</summary>
        private void AddAudit(DpEntity row)
        {
            var doc = Dokument(row);
            // Date is stored as ticks, which GetAuditLog turns back into a DateTime.
            Db.Insert(new Audit(new DpAudit
            {
                Date = DateTime.Now.Ticks,
                Deleted = 0,
                DocumentType = row is OdlazniDokumentUBL ? "Outgoing" : "Incoming",
                DocumentId = row.id,
                StatusCode = doc.statusCode.ToString(),
                StatusMessage = doc.statusMsg
            }));
        }
    }
}
