using System.Text;
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Helpers;
using CalbeTra.Resources;
using CalbeTra.ViewModels;
using NorneFen;
using NorneFen.BusinessObjects;
using Stubs;
using Xunit;

public class DashboardTests : ProgramTest
{
    private readonly string run = Guid.NewGuid().ToString("N")[..6];
    private DashboardViewModel dashboard;
    private DpSettings settings;
    /// <summary>
    /// Each view model passed to OpenDialogEvent is appended here; the tests read the newest one
    /// with Last().
    /// </summary>
    private readonly List<BaseViewModel> dialogs = new();

    /// <summary>
    /// LogIn comes first and gives the settings that are then overridden and saved, so the
    /// dashboard is built from the test's SEF key, auto-send, auto-convert and format rather than
    /// the login defaults.
    /// </summary>
    private DashboardViewModel Open(Company company, int autoSend = 0, int autoConvertIncoming = 0, string format = "xml")
    {
        settings = LogIn(company);
        settings.SefKey = company.SefKey;
        settings.AutoSendToSEF = autoSend;
        settings.AutoConvertIncoming = autoConvertIncoming;
        settings.DocFormat = format;
        Data.SaveSetting(settings);
        dashboard = new DashboardViewModel(settings);
        dashboard.OpenDialogEvent += dialogs.Add;
        return dashboard;
    }

    /// <summary>
    /// Polls every 100 ms and fails the test through Assert once 30 seconds pass without the
    /// condition holding.
    /// </summary>
    private static void WaitFor(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.Now < until, "timed out");
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// The file name is the bare id while the document number inside carries the run prefix; type
    /// 380 is the default, and the search test expects 381 to list as a credit note.
    /// </summary>
    private void Drop(string id, string type = "380") => File.WriteAllText(Path.Combine(settings.OutputPath, id + ".xml"),
        TestData.Invoice(run + id, StandInServer.Prva.Pib, StandInServer.Druga.Pib, typeCode: type));

    private DocumentModel Outgoing(string id) => dashboard.OutgoingDocuments.Single(d => d.DocumentNumber == run + id);
    private DocumentModel Incoming(string id) => dashboard.IncomingDocuments.Single(d => d.DocumentNumber == run + id);

    /// <summary>
    /// Marking the document selected is what gives the command something to act on; with nothing
    /// selected the action reports NoFilesToUpdate, as the outgoing test checks.
    /// </summary>
    private string Run(ActionType action, DocumentModel document)
    {
        document.IsSelected = true;
        bool outgoing = document.FileType == FileType.Outgoing;
        if (outgoing)
            dashboard.SelectedOutgoingAction = dashboard.OutgoingActions.First(a => a.Action == action);
        else
            dashboard.SelectedIncomingAction = dashboard.IncomingActions.First(a => a.Action == action);
        (outgoing ? dashboard.RunOutgoingActionCommand : dashboard.RunIncomingActionCommand).Execute(null);
        return dashboard.Message;
    }

    private void UploadForDruga(string id) => Assert.True(new DpSEFHandler(StandInServer.Url, StandInServer.Prva.SefKey)
        .SalesInvoiceUploadUBL("1", Encoding.UTF8.GetBytes(TestData.Invoice(run + id, StandInServer.Prva.Pib, StandInServer.Druga.Pib)), out _));

    [Fact]
    public void ListsFollowTheEngineAndSearchFilters()
    {
        Open(StandInServer.Prva);
        Drop("L-1");
        Drop("L-2", "381");
        WaitFor(() => dashboard.OutgoingDocuments.Count == 2);
        // AutoSendToSEF is 0 from Open, so a dropped UBL file stays waiting for SEF.
        Assert.Equal(DocStatus.WaitSef, Outgoing("L-1").StatusType);

        dashboard.SearchNumber = "L-2";
        dashboard.SearchCommand.Execute(null);
        Assert.Equal(run + "L-2", dashboard.OutgoingDocuments.Single().DocumentNumber);
        // The number filter is cleared so the type filter alone narrows the list to the credit
        // note.
        dashboard.SearchNumber = null;
        dashboard.SearchType = Strings.KnjiznoOdobrenje;
        dashboard.SearchCommand.Execute(null);
        Assert.Equal(DocType.CreditNote, dashboard.OutgoingDocuments.Single().Type);
        dashboard.SearchType = "Svi";
        dashboard.SearchSenderOrReceiver = "buyer " + StandInServer.Druga.Pib;
        dashboard.DateFrom = dashboard.DateTo = DateTime.Today;
        dashboard.SearchCommand.Execute(null);
        Assert.Equal(2, dashboard.OutgoingDocuments.Count);
        // A start date of tomorrow leaves no document from today, so the list must empty.
        dashboard.DateFrom = DateTime.Today.AddDays(1);
        dashboard.SearchCommand.Execute(null);
        Assert.Empty(dashboard.OutgoingDocuments);
    }

    [Fact]
    public void OutgoingActionsSendLogRejectMailAndDelete()
    {
        Open(StandInServer.Prva);
        Drop("O-1");
        WaitFor(() => dashboard.OutgoingDocuments.Count == 1);
        dashboard.SelectedOutgoingAction = dashboard.OutgoingActions[0];
        dashboard.RunOutgoingActionCommand.Execute(null);
        Assert.Equal(Message.NoFilesToUpdate, dashboard.Message);

        Assert.Equal(Strings.Success, Run(ActionType.Send, Outgoing("O-1")));
        var sent = Outgoing("O-1");
        Assert.Equal(DocStatus.Sent, sent.StatusType);
        dashboard.StatusLogCommand.Execute(sent);
        var log = Assert.IsType<StatusLogViewModel>(dialogs.Last());
        // Status codes 100 and then 200 are expected after one send, both logged today.
        Assert.Equal(new[] { "100", "200" }, log.StatusLogs.Select(a => a.StatusCode));
        Assert.All(log.StatusLogs, a => Assert.Equal(DateTime.Today, a.Date?.Date));

        Assert.Equal(Strings.Success, Run(ActionType.SendToAccountant, sent));
        Assert.True(Outgoing("O-1").Sent);

        new DpSEFHandler(StandInServer.Url, StandInServer.Druga.SefKey).AcceptRejectPurchaseInvoice(sent.SefId, "", true);
        Run(ActionType.Reject, Outgoing("O-1"));
        Assert.Equal(run + "O-1", Assert.IsType<RejectionReasonViewModel>(dialogs.Last()).Document.DocumentNumber);
        DashboardViewModel.DBViewModel.RejectDeleteIncomingDocument("povucena");
        Assert.Equal(string.Format(Message.FilesCancellationSuccess, run + "O-1"), dashboard.Message);
        Assert.Equal("Cancelled|Storno", Outgoing("O-1").Status);

        // The path is read before deleting, since the model leaves the list afterwards.
        var file = Outgoing("O-1").UBLFile;
        // Only the text before the colon is compared, because the full message goes on to list the
        // deleted numbers.
        Assert.StartsWith(Message.FilesDeleteSuccess.Split(':')[0], Run(ActionType.Delete, Outgoing("O-1")));
        Assert.False(File.Exists(file));
        Assert.Empty(dashboard.OutgoingDocuments);
    }

    [Fact]
    public void WaitingAndUnconvertedDocumentsAreSentThroughTheirRoute()
    {
        Open(StandInServer.Prva);
        File.WriteAllText(Path.Combine(settings.OutputPath, "plain.txt"),
            $"ID;{run}P-1\nIssueDate;{DateTime.Now:yyyy-MM-dd}\nSellerPib;{StandInServer.Prva.Pib}\nBuyerPib;{StandInServer.Druga.Pib}\n");
        WaitFor(() => dashboard.OutgoingDocuments.Count == 1);
        // Taken by position, as it is the only outgoing document and is still waiting for
        // conversion.
        var waiting = dashboard.OutgoingDocuments[0];
        Assert.Equal(DocStatus.WaitEdex, waiting.StatusType);

        Run(ActionType.Send, waiting);
        var converted = Outgoing("P-1");
        Assert.Equal(DocStatus.WaitSef, converted.StatusType);
        Assert.Equal(Strings.Success, Run(ActionType.Send, converted));
        Assert.Equal(DocStatus.Sent, Outgoing("P-1").StatusType);
        // Sending an already sent document still reports success, and the audit log keeps the
        // three codes, 101 for the conversion step, then 100 and 200.
        Assert.Equal(Strings.Success, Run(ActionType.Send, Outgoing("P-1")));
        Assert.Equal(new[] { "101", "100", "200" }, Data.GetAuditLog(Outgoing("P-1")).Select(a => a.StatusCode));
    }

    [Fact]
    public async Task IncomingDocumentsAreFetchedAcceptedDeclinedAndMailed()
    {
        UploadForDruga("I-1");
        UploadForDruga("I-2");
        Open(StandInServer.Druga);
        dashboard.FetchIncomingCommand.Execute(null);
        // A second fetch of the same invoices must still report success.
        dashboard.FetchIncomingCommand.Execute(null);
        Assert.Equal(Strings.Success, dashboard.Message);
        var first = Incoming("I-1");
        Assert.Equal("Seller " + StandInServer.Prva.Pib, first.SenderOrReceiver);
        Assert.Contains("DocumentBody", File.ReadAllText(first.UBLFile));
        // Incoming conversion is off by default in Open, so the user folder stays empty.
        Assert.Empty(Directory.GetFileSystemEntries(settings.UserInDefaultPath));

        Assert.Equal(Strings.Success, Run(ActionType.Accept, first));
        Assert.Equal(DocStatus.Aproved, Incoming("I-1").StatusType);
        Assert.Equal(Message.InvoiceAlreadyApprovedMessage, Run(ActionType.Accept, Incoming("I-1")));

        Run(ActionType.Decline, Incoming("I-2"));
        Assert.IsType<RejectionReasonViewModel>(dialogs.Last());
        DashboardViewModel.DBViewModel.RejectDeleteIncomingDocument(Strings.Reason2);
        var declined = Incoming("I-2");
        Assert.Equal(DocStatus.Rejected, declined.StatusType);
        Assert.Equal(Strings.Reason2, ((DolazniDokumentUBL)Data.ControlBoard.dpDbManager.SelectList("DolazniDokumentUBL").Single(e => e.id == declined.Id)).dokument.rejectionReason);
        Assert.Equal("Rejected", (await new DpSEFHandler(StandInServer.Url, StandInServer.Druga.SefKey).PurchaseInvoiceInfo(declined.SefId.ToString())).GetString("Status"));
        Assert.Equal(Message.InvoiceAlreadyRejectedMessage, Run(ActionType.Accept, declined));
        Assert.Equal(Message.FailedToCancelDocuments, Data.RejectOrCancel(new List<DocumentModel> { Incoming("I-1") }, "kasno"));

        File.Delete(Incoming("I-1").UBLFile);
        // With the UBL file gone, sending to the accountant reports the number and the seller PIB.
        Assert.Equal(string.Format(Message.UBLNotFound, run + "I-1", StandInServer.Prva.Pib), Run(ActionType.SendToAccountant, Incoming("I-1")));
    }

    [Fact]
    public void IncomingDocumentsAreConvertedIntoTheUsersFormat()
    {
        UploadForDruga("C-1");
        Open(StandInServer.Druga, autoConvertIncoming: 1, format: "txt");
        DpControlBoard.Settings.SefKey = "wrong";
        Data.ControlBoard.SetConfig(DpControlBoard.Settings);
        Assert.Equal(Message.StatusCheckErrorMessage, Data.FetchIncoming());
        Assert.Empty(dashboard.IncomingDocuments);

        DpControlBoard.Settings.SefKey = StandInServer.Druga.SefKey;
        Data.SaveSetting(DpControlBoard.Settings);
        dashboard.FetchIncomingCommand.Execute(null);
        var row = (DolazniDokumentUBL)Data.ControlBoard.dpDbManager.SelectList("DolazniDokumentUBL").Single(e => e.id == Incoming("C-1").Id);
        Assert.EndsWith(".txt", row.dokument.convertedFilePath);
        Assert.StartsWith($"ID;{run}C-1\n", File.ReadAllText(row.dokument.convertedFilePath));
    }
}
