/*
 * Checks DpDbManager against a new SQLite file inside each test's own home folder. It covers the
 * tables a new database gets, the upgrade of older tables that lack the sent column, and a
 * SqliteException for a file that is not a database. It also runs insert, select, update and
 * delete for all four entity types and the OnDbOperation events they raise. Each test calls
 * TestData.NewHome before Initialize so that the path it opens is new.
 */
using Microsoft.Data.Sqlite;
using NorneFen;
using NorneFen.BusinessObjects;
using NorneFen.Utils;
using Xunit;

public class DbManagerTests
{
    /// <summary>
    /// NewHome must run before the manager is built so that LocalApplicationData resolves inside
    /// the new folder.
    /// </summary>
    private static DpDbManager NewDb()
    {
        TestData.NewHome();
        var db = new DpDbManager();
        db.Initialize();
        return db;
    }

    [Fact]
    public void NewDatabaseGetsItsFourTables()
    {
        var db = NewDb();
        // SQLite's own sqlite_ tables are left out, and the rows are sorted by name to compare
        // them in order.
        var names = db.SelectDataTable("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%' ORDER BY name")
            .Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]);
        Assert.Equal(new[] { "Audit", "DolazniDokumentUBL", "OdlazniDokumentUBL", "Settings" }, names);
        db.Close();
    }

    [Fact]
    public void OldDatabaseGetsTheSentColumns()
    {
        TestData.NewHome();
        // Builds the database path the same way Initialize does; the asserts below show that
        // Initialize upgrades the tables made here.
        var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SefLink";
        Directory.CreateDirectory(folder);
        var file = folder + "\\SefLink.db";
        using (var c = new SqliteConnection("Data Source=" + file))
        {
            c.Open();
            foreach (var t in new[] { "OdlazniDokumentUBL", "DolazniDokumentUBL" })
                new SqliteCommand($"CREATE TABLE {t}(id integer primary key autoincrement, docNo text)", c).ExecuteNonQuery();
        }
        // Microsoft.Data.Sqlite pools connections; clearing the pools releases the file before the
        // manager opens it.
        SqliteConnection.ClearAllPools();

        var db = new DpDbManager();
        db.Initialize();
        foreach (var t in new[] { "OdlazniDokumentUBL", "DolazniDokumentUBL" })
            Assert.Equal(1, db.SelectDataTable($"SELECT name FROM pragma_table_info('{t}') WHERE name = 'sent'").Rows.Count);
        db.Close();

        SqliteConnection.ClearAllPools();
        // The pools are cleared first so the file can be overwritten. Initialize must then throw
        // rather than start over on a file that is not a database.
        File.WriteAllText(file, "not a database, but long enough to be read as one: " + new string('x', 100));
        Assert.Throws<SqliteException>(() => new DpDbManager().Initialize());
    }

    [Fact]
    public async Task EntitiesRoundTripAndRaiseOnDbOperation()
    {
        var db = NewDb();
        var seen = new List<string>();
        db.OnDbOperation += (e, op) => seen.Add(e.Name + " " + op);

        // The quote and double quotes in docNo test how values are written. A timeStamp of
        // 5,000,000,000 is beyond the int range, so it must be kept as a 64-bit value.
        var outgoing = new OdlazniDokumentUBL(new DpDokument { docNo = "O'Brien \"1\"", receiverTID = "100", statusCode = 100, date = 20261214, timeStamp = 5_000_000_000 });
        var incoming = new DolazniDokumentUBL(new DpDokument { docNo = "IN-1", senderTID = "200", senderName = "Firma", sefId = 7 });
        var settings = new Settings(new DpSettings { Username = "a@b.rs", AutoConvertIncoming = 1, OutputPath = "/x/" });
        var audit = new Audit(new DpAudit { DocumentId = 3, StatusCode = "200", Date = DateTime.Now.Ticks, DocumentType = "Outgoing", Deleted = 0 });
        foreach (var e in new DpEntity[] { outgoing, incoming, settings, audit })
            db.Insert(e);

        // a new entity from a sample's GetInstance reads a row, as the database's samples are registered
        using (var c = new SqliteConnection("Data Source=" + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SefLink\\SefLink.db"))
        {
            c.Open();
            // Samples built with a null document only supply Name and GetInstance; each
            // GetInstance gives a new entity that SubmitReader fills from the first row.
            foreach (var sample in new DpEntity[] { new OdlazniDokumentUBL(null), new DolazniDokumentUBL(null), new Settings(null), new Audit(null) })
            {
                using var row = new SqliteCommand("SELECT * FROM " + sample.Name, c).ExecuteReader();
                row.Read();
                var read = sample.GetInstance();
                read.SubmitReader(row);
                Assert.True(read.id > 0);
            }
        }

        var o = (OdlazniDokumentUBL)db.SelectList("OdlazniDokumentUBL").Single();
        Assert.Equal(outgoing.id, o.id);
        Assert.Equal("O'Brien \"1\"", o.dokument.docNo);
        Assert.Equal(5_000_000_000, o.dokument.timeStamp);
        // The second argument is a WHERE condition; "sefId=7" matches only the incoming row.
        var i = (DolazniDokumentUBL)(await db.SelectListAsync("DolazniDokumentUBL", "sefId=7")).Single();
        Assert.Equal("Firma", i.dokument.senderName);
        var s = (Settings)db.SelectList("Settings").Single();
        Assert.Equal(1, s.setting.AutoConvertIncoming);
        Assert.Equal("a@b.rs", s.setting.Username);
        var a = (Audit)db.SelectList("Audit", "documentId=3").Single();
        Assert.Equal("Outgoing", a.audit.DocumentType);

        o.dokument.statusCode = 200;
        db.Update(o);
        s.setting.Username = "c@d.rs";
        db.Update(s);
        // The apostrophe checks that updates write quotes as well.
        a.audit.StatusMessage = "it's ok";
        db.Update(a);
        Assert.Equal(200, ((OdlazniDokumentUBL)db.SelectList("OdlazniDokumentUBL").Single()).dokument.statusCode);
        Assert.Equal("c@d.rs", ((Settings)db.SelectList("Settings").Single()).setting.Username);
        Assert.Equal("it's ok", ((Audit)db.SelectList("Audit").Single()).audit.StatusMessage);

        // Deleting the incoming row leaves the outgoing table untouched.
        db.Delete(i);
        Assert.Empty(db.SelectList("DolazniDokumentUBL"));
        Assert.Equal(1, db.SelectDataTable("SELECT * FROM OdlazniDokumentUBL").Rows.Count);
        // Each event joins the entity's Name and an operation word, e.g. "Settings UPDATE".
        Assert.Contains("OdlazniDokumentUBL INSERT", seen);
        Assert.Contains("Settings UPDATE", seen);
        Assert.Contains("DolazniDokumentUBL DELETE", seen);
        db.Close();
    }
}
