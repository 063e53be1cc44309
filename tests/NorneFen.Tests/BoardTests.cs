/*
 * Runs DpControlBoard the way a program would and checks what ends up on disk and in the database.
 * StartBoard builds a DpSettings with every folder under a new home, the company's credentials and
 * token, and the two auto flags. It passes that DpSettings to SetConfig and opens a second
 * DpDbManager, reader, on the same database. The tests drop files into OutputPath and poll reader
 * until enough outgoing rows exist. They then check status codes, messages, archive and converted
 * paths, and audit rows. Dispose shuts down every board started, so a failed assertion still
 * leaves no engine running.
 */
using System.Text;
using NorneFen;
using NorneFen.BusinessObjects;
using NorneFen.Utils;
using Stubs;
using Xunit;

/// <summary>The engine as a program joins it: SetConfig(settings), then Start(), against the stand-in.</summary>
public class BoardTests : IDisposable
{
    /// <summary>
    /// Every board that StartBoard creates is kept here so Dispose can stop each one, even when a
    /// test fails midway.
    /// </summary>
    private readonly List<DpControlBoard> boards = new();
    private string home;
    private DpSettings settings;
    private DpDbManager reader;

    /// <summary>
    /// autoSend and autoConvert go straight into AutoSendToSEF and AutoConvert; these tests pass
    /// 1,1 to send and convert at once, or 0,0 to only register files.
    /// </summary>
    private DpControlBoard StartBoard(Company company, int autoSend, int autoConvert)
    {
        // Reading Url runs StandInServer's static setup first, which sets the SEF, Edoks and
        // company-info environment variables before the board reads them. NewHome then points HOME
        // at an empty folder, so each board gets a new database.
        _ = StandInServer.Url;
        home = TestData.NewHome();
        // The password is stored enciphered with a key made from the user name, and the token
        // carries the company's PIB for the seller check.
        settings = new DpSettings
        {
            OutputPath = TestData.Folder(home, "out"),
            ProcessedFolder = TestData.Folder(home, "processing"),
            OutConvertedFolder = TestData.Folder(home, "converted"),
            PdfFolder = TestData.Folder(home, "pdf"),
            OutSentFolder = TestData.Folder(home, "sent"),
            OutNotSendFolder = TestData.Folder(home, "notsent"),
            Username = company.User,
            Password = CeasarCipher.Encipher(company.Password, CeasarCipher.MakeKeyFromUserName(company.User)),
            AppId = "app-1",
            SefKey = company.SefKey,
            Token = TestData.Token(company.Pib),
            AutoSendToSEF = autoSend,
            AutoConvert = autoConvert
        };
        var board = new DpControlBoard();
        boards.Add(board);
        // The first test expects SetConfig alone, before Start, to leave DpEdoksHandler.token set.
        board.SetConfig(settings);
        // reader is a separate DpDbManager on the same database, so the tests see what the board
        // wrote without going through the board's own manager.
        reader = new DpDbManager();
        reader.Initialize();
        return board;
    }

    /// <summary>
    /// Polls every 200 ms for up to 40 seconds, rereading all OdlazniDokumentUBL rows each time. It
    /// returns as soon as at least count rows exist, so the list can hold more. On timeout the
    /// message shows how many rows were reached.
    /// </summary>
    private List<DpDokument> WaitForDocuments(int count)
    {
        var until = DateTime.Now.AddSeconds(40);
        List<DpDokument> docs;
        while ((docs = reader.SelectList("OdlazniDokumentUBL").Select(e => ((OdlazniDokumentUBL)e).dokument).ToList()).Count < count)
        {
            Assert.True(DateTime.Now < until, $"{docs.Count} of {count} documents processed");
            Thread.Sleep(200);
        }
        return docs;
    }

    /// <summary>
    /// OutputPath ends with "/" (see TestData.Folder), so plain concatenation puts the file inside
    /// it.
    /// </summary>
    private void Drop(string name, string content) => File.WriteAllText(settings.OutputPath + name, content);

    /// <summary>
    /// Semicolon-separated key;value lines, one field per line; the date defaults to today so that
    /// the date check passes.
    /// </summary>
    private static string Plain(string id, string seller, string buyer, string date = null) =>
        $"ID;{id}\nIssueDate;{date ?? DateTime.Now.ToString("yyyy-MM-dd")}\nInvoiceTypeCode;380\nSellerPib;{seller}\nSellerName;S\nBuyerPib;{buyer}\nBuyerName;B\n";

    /// <summary>
    /// Four-digit year, a slash and a two-digit month: the subfolder that sent, converted and
    /// notsent archives use for a document dated this month.
    /// </summary>
    private static string Month => DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM");

    [Fact]
    public void SetConfigStartsTheUnitsAndStartWritesTheTable()
    {
        var board = StartBoard(StandInServer.Prva, 1, 1);
        Assert.False(string.IsNullOrEmpty(DpEdoksHandler.token));
        // the first pass fails, with no PDF folder yet; the next one writes the table
        Directory.Delete(settings.PdfFolder);
        board.Start();
        Thread.Sleep(500);
        Directory.CreateDirectory(settings.PdfFolder);
        var tsv = settings.PdfFolder + "OdlazniDokumentUBL.tsv";
        var until = DateTime.Now.AddSeconds(10);
        // Waits at most 10 seconds; if the file never appears, the ReadAllText below fails the
        // test.
        while (!File.Exists(tsv) && DateTime.Now < until)
            Thread.Sleep(100);
        Assert.StartsWith("id\tsefId\tdocType\tdocNo\t", File.ReadAllText(tsv));

        // Calling SetConfig again on a started board is expected to keep it processing: the
        // invoice dropped next still reaches status 200.
        board.SetConfig(settings);
        Drop("inv.xml", TestData.Invoice("INV-11", StandInServer.Prva.Pib, StandInServer.Druga.Pib));
        Assert.Equal(200, WaitForDocuments(1)[0].statusCode);

        // without a folder for sent files no file manager starts, and the board still restarts
        settings.OutSentFolder = null;
        // There is no assertion here; the test fails only if SetConfig throws with OutSentFolder
        // null.
        board.SetConfig(settings);
    }

    [Fact]
    public void OutgoingFilesEndWithTheirStatusArchivedAndAudited()
    {
        StartBoard(StandInServer.Prva, 1, 1);
        var (prva, druga) = (StandInServer.Prva.Pib, StandInServer.Druga.Pib);
        // The five files cover each path: a valid invoice, one where Druga is the seller, one with
        // an old date, plain text to convert, and text that is neither.
        Drop("valid.xml", TestData.Invoice("INV-21", prva, druga));
        Drop("foreign.xml", TestData.Invoice("INV-22", druga, prva));
        Drop("olddate.xml", TestData.Invoice("INV-23", prva, druga, "2020-01-02"));
        Drop("plain.txt", Plain("INV-24", prva, druga));
        Drop("junk.txt", "nothing to read here");
        var docs = WaitForDocuments(5);
        // later.xml is dropped only after the first five are done, so it must be picked up by a
        // later pass of the running board.
        Drop("later.xml", TestData.Invoice("INV-26", prva, druga));
        docs = WaitForDocuments(6).OrderBy(d => d.fileName).ToList();

        // Stored file names put a timestamp after a space, so the part before the first space is
        // the dropped name without extension, e.g. "valid". ToDictionary would throw on a repeated
        // name.
        var byName = docs.ToDictionary(d => d.fileName.Split(' ')[0]);
        Assert.Equal(200, byName["valid"].statusCode);
        Assert.True(byName["valid"].sefId > 0);
        Assert.Contains("/sent/" + Month + "/valid ", byName["valid"].archivePath);
        Assert.True(File.Exists(byName["valid"].archivePath));
        // The token holds Prva's PIB, so an invoice with Druga as seller fails with 500 and the
        // PIB mismatch message.
        Assert.Equal((500, "PIB na fakturi ne odgovara Vašem PIB-u."), (byName["foreign"].statusCode, byName["foreign"].statusMsg));
        Assert.Contains("/notsent/", byName["foreign"].archivePath);
        Assert.Equal((500, "Pogrešan datum fakture."), (byName["olddate"].statusCode, byName["olddate"].statusMsg));
        // The archive subfolder follows the invoice's own date, so an invoice dated 2020-01-02
        // lands in notsent/2020/01 and not in this month's folder.
        Assert.Contains("/notsent/2020/01/", byName["olddate"].archivePath);
        Assert.Equal(200, byName["plain"].statusCode);
        Assert.True(File.Exists(byName["plain"].convertedFilePath));
        // The converted UBL copy is named "To UBL " followed by the dropped name and its
        // timestamp.
        Assert.Contains("/converted/" + Month + "/To UBL plain ", byName["plain"].convertedFilePath);
        // A file that is neither UBL nor convertible gets 401 and is archived under notsent.
        Assert.Equal(401, byName["junk"].statusCode);
        Assert.Contains("/notsent/" + Month + "/junk ", byName["junk"].archivePath);
        Assert.Equal(200, byName["later"].statusCode);
        // Every file has been moved out of the processing folder, whatever its outcome.
        Assert.Empty(Directory.GetFiles(settings.ProcessedFolder));

        var audits = reader.SelectList("Audit").Select(e => ((Audit)e).audit).ToList();
        Assert.Equal(6, audits.Count);
        Assert.All(audits, a => Assert.Equal("Outgoing", a.DocumentType));
        // Six audits for six documents and as many distinct DocumentIds as documents, so each
        // document got exactly one audit.
        Assert.Equal(docs.Count, audits.Select(a => a.DocumentId).Distinct().Count());
    }

    [Fact]
    public void DocumentsLeftUnsentAreSentLater()
    {
        // With both flags off, files are registered but not sent: the UBL invoice gets 100 and the
        // plain text, still unconverted, gets 101.
        var board = StartBoard(StandInServer.Prva, 0, 0);
        Drop("ready.xml", TestData.Invoice("INV-31", StandInServer.Prva.Pib, StandInServer.Druga.Pib));
        Drop("plain.txt", Plain("INV-41", StandInServer.Prva.Pib, StandInServer.Druga.Pib));
        WaitForDocuments(2);
        // The board's own manager is read here because SlanjeNaSEF and SlanjeNaEdoks take the
        // whole OdlazniDokumentUBL entity, id included.
        var rows = board.dpDbManager.SelectList("OdlazniDokumentUBL").Cast<OdlazniDokumentUBL>().ToList();
        var ready = rows.Single(r => r.dokument.fileName.StartsWith("ready"));
        var plain = rows.Single(r => r.dokument.fileName.StartsWith("plain"));
        Assert.Equal((100, 101), (ready.dokument.statusCode, plain.dokument.statusCode));
        Assert.Contains("/notsent/", ready.dokument.archivePath);

        // SEF refusing the API key with an empty reply
        var handler = board.dpSEFHandler;
        // A handler with a wrong key makes SEF answer with an empty reply; SlanjeNaSEF returns
        // false and the row moves to 500.
        board.dpSEFHandler = new DpSEFHandler(StandInServer.Url, "wrong");
        Assert.False(board.SlanjeNaSEF(ready));
        Assert.Equal(500, ready.dokument.statusCode);
        // DpControlBoard.Settings is static, so switching AutoSendToSEF on here affects the
        // running board without another SetConfig.
        DpControlBoard.Settings.AutoSendToSEF = 1;
        var refused = settings.ProcessedFolder + "refused.xml";
        File.WriteAllText(refused, TestData.Invoice("INV-27", StandInServer.Prva.Pib, StandInServer.Druga.Pib));
        // A file written straight into ProcessedFolder and handed to ProcessFilePool skips the
        // output-folder watcher. The empty SEF reply gives it 500 with the generic unknown-error
        // message.
        board.dpFileManager.ProcessFilePool(new DpFilePool(new[] { refused }));
        var unknown = ((OdlazniDokumentUBL)board.dpDbManager.SelectList("OdlazniDokumentUBL", "docNo='INV-27'").Single()).dokument;
        Assert.Equal((500, "Nepoznata greška"), (unknown.statusCode, unknown.statusMsg));
        // The original handler goes back so that the next send reaches SEF with the right key.
        board.dpSEFHandler = handler;

        // The same row, retried with a working key, reaches 200, and its archive file moves under
        // OutSentFolder.
        Assert.True(board.SlanjeNaSEF(ready));
        var sent = (OdlazniDokumentUBL)board.dpDbManager.SelectList("OdlazniDokumentUBL", "id=" + ready.id).Single();
        Assert.Equal(200, sent.dokument.statusCode);
        Assert.StartsWith(settings.OutSentFolder, sent.dokument.archivePath);
        Assert.True(File.Exists(sent.dokument.archivePath));
        // Last() takes the newest audit for this id, since earlier steps of the same document may
        // have added their own.
        var audit = board.dpDbManager.SelectList("Audit", "documentId=" + ready.id).Cast<Audit>().Last().audit;
        Assert.Equal(("Outgoing", "200"), (audit.DocumentType, audit.StatusCode));
        // Audit.Date is stored in ticks, so it is compared with today's ticks.
        Assert.True(audit.Date > DateTime.Today.Ticks);

        // SlanjeNaEdoks converts the plain-text row and then sends it, so afterwards it has a SEF
        // id and a converted file.
        Assert.True(board.SlanjeNaEdoks(plain));
        var converted = (OdlazniDokumentUBL)board.dpDbManager.SelectList("OdlazniDokumentUBL", "id=" + plain.id).Single();
        Assert.Equal(200, converted.dokument.statusCode);
        Assert.True(converted.dokument.sefId > 0);
        Assert.True(File.Exists(converted.dokument.convertedFilePath));
    }

    [Fact]
    public void NamesComeFromTheDatabaseElseTheRegistry()
    {
        var board = StartBoard(StandInServer.Prva, 0, 0);
        // Druga is not in the new database, so its name has to come from the company registry that
        // COMPANY_INFO_URL points at.
        Assert.Equal(StandInServer.Druga.Name, board.GetSenderName(new DpDokument { senderTID = StandInServer.Druga.Pib }));
        // An incoming row with sender 999 makes the database the source for that PIB.
        board.dpDbManager.Insert(new DolazniDokumentUBL(new DpDokument { senderTID = "999", senderName = "Iz baze" }));
        Assert.Equal("Iz baze", board.GetSenderName(new DpDokument { senderTID = "999" }));
        // A name already on the document is returned as it is, without a lookup.
        Assert.Equal("Vec poznat", board.GetSenderName(new DpDokument { senderTID = "999", senderName = "Vec poznat" }));
        Assert.Equal(StandInServer.Druga.Name, board.GetReceiverName(new DpDokument { receiverTID = StandInServer.Druga.Pib }));
    }

    public void Dispose()
    {
        foreach (var board in boards)
        {
            // ShutDown comes before Stop for each board, as the program ends it.
            board.ShutDown();
            board.Stop();
        }
        // reader is null when StartBoard never ran.
        reader?.Close();
    }
}
