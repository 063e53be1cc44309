using System.IdentityModel.Tokens.Jwt;
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Helpers;
using CalbeTra.Integration;
using CalbeTra.Resources;
using CalbeTra.ViewModels;
using NorneFen;
using NorneFen.BusinessObjects;
using Xunit;

public class LoginTests : ProgramTest
{
    [Fact]
    public void FirstLoginSavesDefaultFoldersCipheredPasswordAndToken()
    {
        var company = StandInServer.Prva;
        var settings = LogIn(company);
        // First login fills a fixed folder layout under SefLink with Windows separators, some
        // paths ending in a backslash and some not.
        Assert.EndsWith("\\SefLink\\Outgoing", settings.OutputPath);
        Assert.EndsWith("\\Outgoing\\Obradjen\\", settings.ProcessedFolder);
        Assert.EndsWith("\\Outgoing\\Konvertovan\\", settings.OutConvertedFolder);
        Assert.EndsWith("\\Outgoing\\Pdf\\", settings.PdfFolder);
        Assert.EndsWith("\\Outgoing\\Poslato\\", settings.OutSentFolder);
        Assert.EndsWith("\\Outgoing\\Nije poslato\\", settings.OutNotSendFolder);
        Assert.EndsWith("\\Dolazni dokumenti\\Dolazni UBL", settings.InputPath);
        Assert.Equal(settings.InputPath, settings.UBLInDefaultPath);
        Assert.EndsWith("\\Dolazni dokumenti\\Dolazni dokumenti", settings.UserInDefaultPath);
        Assert.True(Directory.Exists(settings.OutSentFolder));
        // Shortcuts are read as text files whose second line holds the URL target.
        string Target(string shortcut) => File.ReadAllLines(Path.Combine(Home, "Desktop", shortcut))[1];
        Assert.Equal("URL=file://" + settings.OutputPath, Target("SEF_Odlazni.lnk"));
        Assert.EndsWith("\\SefLink\\Dolazni dokumenti", Target("SEF_Dolazni.lnk"));
        Assert.Equal((company.User, 0, 1), (settings.Username, settings.FirstLogin, settings.RememberUser));
        Assert.NotEqual(company.Password, settings.Password);
        // The stored password is ciphered with a key made from the user name, so deciphering with
        // that key returns the original.
        Assert.Equal(company.Password, CeasarCipher.Decipher(settings.Password, CeasarCipher.MakeKeyFromUserName(company.User)));
        Assert.Equal(company.Pib, new JwtSecurityToken(settings.Token).Payload["pib"]);
        Assert.True(Guid.TryParse(settings.AppId, out _));
    }

    [Fact]
    public void WrongCredentialsAndMalformedInputSaveNothing()
    {
        // A wrong password comes back as the text "500", and GetSettings being null afterwards
        // shows that none of the three attempts saved settings.
        Assert.Equal("500", Data.Login(StandInServer.Prva.User, "wrong password", true, null));
        Assert.Equal(Message.InvalidEmailFormat, Data.Login("not an email", "lozinka1", true, null));
        // The five-character password fails the length check.
        Assert.Equal(Message.InvalidPasswordLength, Data.Login(StandInServer.Prva.User, "12345", true, null));
        Assert.Null(Data.GetSettings());
        Assert.StartsWith("Email mora", Message.InvalidEmailFormat);
    }

    [Fact]
    public void RememberedUserIsLoggedInAtStart()
    {
        LogIn(StandInServer.Prva);
        var main = new MainViewModel();
        DpSettings shown = null;
        main.DashboardEvent += s => shown = s;
        main.GetSettings();
        Assert.Equal(StandInServer.Prva.User, shown?.Username);

        var settings = Data.GetSettings();
        settings.Password = CeasarCipher.Encipher("wrong password", CeasarCipher.MakeKeyFromUserName(settings.Username));
        // Clearing the token keeps it from being reused, as TokenHandler reuses a valid one, so
        // start-up has to try the wrong stored password.
        settings.Token = null;
        Data.SaveSetting(settings);
        main = new MainViewModel();
        // Throws if a dashboard opens, so reaching the asserts means the login failed.
        main.DashboardEvent += s => throw new Exception("no dashboard for a wrong password");
        main.GetSettings();
        Assert.Equal("500", main.LoginErrorMessage);
        Assert.True(main.LoginErrorVisibility);
    }

    [Fact]
    public void OnboardingSaveStoresFormatFoldersAndOpensTheDashboard()
    {
        var onboarding = new SecondOnboardingViewModel(LogIn(StandInServer.Prva));
        bool dashboard = false;
        onboarding.DashboardEvent += () => dashboard = true;
        onboarding.IsCsvChecked = true;
        onboarding.OutgoingLocation = "/izlaz";
        onboarding.AutoConvertIncoming = false;
        onboarding.SaveCommand.Execute(null);

        var saved = Data.GetSettings();
        Assert.True(dashboard);
        // Checking CSV is stored as DocFormat "csv", FirstLogin becomes 1 and the false flag is
        // stored as 0.
        Assert.Equal((1, "csv", "/izlaz", 0), (saved.FirstLogin, saved.DocFormat, saved.OutgoingLocation, saved.AutoConvertIncoming));
    }

    [Fact]
    public void SettingsScreenShowsAndSavedSettingsReachTheEngine()
    {
        var settings = LogIn(StandInServer.Prva);
        settings.DocFormat = "xml";
        Data.SaveSetting(settings);
        // The engine is started here so DpControlBoard settings exist for the saved screen
        // settings to reach.
        Data.StartEngine(settings);

        var screen = new SettingsViewModel(settings);
        Assert.Equal((settings.InputPath, settings.OutputPath, true, false), (screen.InputPath, screen.OutputPath, screen.IsXmlChecked, screen.AutoSendToSef));
        screen.AutoSendToSef = true;
        screen.SefKey = StandInServer.Prva.SefKey;
        Assert.True(Data.SaveSetting(screen.Settings));

        Assert.Equal(1, Data.GetSettings().AutoSendToSEF);
        Assert.Equal((1, StandInServer.Prva.SefKey), (DpControlBoard.Settings.AutoSendToSEF, DpControlBoard.Settings.SefKey));
        Assert.Equal(200, Data.ControlBoard.dpSEFHandler.CheckApiKey());
    }

    [Fact]
    public void TokenHandlerReusesAValidTokenAndLogsInForAnExpiredOne()
    {
        var company = StandInServer.Prva;
        var valid = TestData.Token(company.Pib);
        // A valid token comes back unchanged even with a bogus password and an address on port 9,
        // so no login is needed for it.
        var reused = new TokenHandler().CheckToken(company.User, "any", "http://127.0.0.1:9/api/", valid, "app", "os", "pc");
        Assert.Equal((true, valid), (reused.Item1, reused.Item2));

        // A token that expired five minutes ago forces a login; the right password gives a new
        // token, and a wrong one fails.
        var expired = TestData.Token(company.Pib, DateTime.UtcNow.AddMinutes(-5));
        var renewed = new TokenHandler().CheckToken(company.User, company.Password, StandInServer.Url + "api/", expired, "app", "os", "pc");
        Assert.True(renewed.Item1);
        Assert.NotEqual(expired, renewed.Item2);
        Assert.False(new TokenHandler().CheckToken(company.User, "wrong", StandInServer.Url + "api/", expired, "app", "os", "pc").Item1);
    }

    [Fact]
    public void DocumentCreateMapsAStoredDocument()
    {
        var files = new FileManager();
        var doc = new DpDokument { sefId = 4, fileName = "f.txt", statusCode = 101, statusMsg = "m", receiverName = "Kupac", senderName = "Prodavac", docNo = "7", docType = 381, date = 20260305, archivePath = "/a/f.txt", sent = 1 };
        var model = files.DocumentCreate(doc, true, 9, null);
        // Status code 101 maps to WaitEdex, doc type 381 to CreditNote, and on the outgoing side
        // the receiver is shown; the archive path gets ".xml" added and the yyyyMMdd integer
        // becomes a date.
        Assert.Equal((9, 4, FileType.Outgoing, "f.txt", DocStatus.WaitEdex, "Kupac", DocType.CreditNote, true), (model.Id, model.SefId, model.FileType, model.Name, model.StatusType, model.SenderOrReceiver, model.Type, model.Sent));
        Assert.Equal(("/a/f.txt.xml", new DateTime(2026, 3, 5)), (model.UBLFile, model.Date));
        // Status joins the status type and the status message with a bar.
        Assert.Equal("WaitEdex|m", model.Status);

        doc.statusCode = 999;
        doc.docType = 999;
        doc.date = null;
        doc.archivePath = "/a/f.xml";
        model = files.DocumentCreate(doc, false, 9, null);
        // Unknown codes map to the unknown enums, the incoming side shows the sender, a path
        // already ending in .xml is kept, and a null date stays null.
        Assert.Equal((DocStatus.UnknownStatus, DocType.UnknownType, "Prodavac", "/a/f.xml", (DateTime?)null), (model.StatusType, model.Type, model.SenderOrReceiver, model.UBLFile, model.Date));
    }

    [Fact]
    public void LoggingManagerAppendsToItsLog()
    {
        new CalbeTra.BusinessLogic.LoggingManager().Log("Test", "Method", run, LogType.Info);
        // A log line is written as "*** Info *** Class.Method - message", and the GUID makes this
        // line unique to the run.
        Assert.Contains($"*** Info *** Test.Method - {run}", File.ReadAllText(Path.Combine(@"C:\Belmerex", "Log.txt")));
    }

    /// <summary>
    /// A full GUID, used only as the message text the logging test searches for.
    /// </summary>
    private readonly string run = Guid.NewGuid().ToString("N");

    [Fact]
    public void ResourcesLoadUnderTheirNames()
    {
        // The delete action's name appears twice in the outgoing actions.
        Assert.Equal(new[] { "Posalji dokument", "Obrisi dokument", "Obrisi dokument", "Salje racunovodji" }, Collections.GetOutgoingActions().Select(a => a.Name));
        Assert.Equal(new[] { ActionType.Decline, ActionType.Delete, ActionType.Accept, ActionType.SendToAccountant }, Collections.GetIncomingActions().Select(a => a.Action));
        Assert.Equal(new[] { "Svi", "Komercijalna faktura", "Knjizno odobrenje", "Knjizno zaduzenje", "Korigovana faktura", "Avansna faktura", "Nepoznat tip" }, Collections.GetDocumentTypes());
        // The delete message puts a blank line, written with CRLF, before the listed numbers.
        Assert.Equal("U sistemu su obrisana sledeca dokumenta:\r\n\r\nA", string.Format(Message.FilesDeleteSuccess, "A"));
    }
}
