/*
 * Persists application settings held in a DpSettings object as a row of the Settings SQLite table,
 * following the same pattern as the document entity. GetCreateQuery declares the columns,
 * GetInsertQuery and GetUpdateQuery turn each DpSettings member into a SQL literal through the
 * inherited GetSqlValue, and SubmitReader loads a result row back. The table mixes integer and
 * text columns. All twenty-four data columns are listed by hand in each builder, so they must be
 * kept in step with each other and with DpSettings.
 */
using System.Text;
using NorneFen.Utils;
using Microsoft.Data.Sqlite;

namespace NorneFen.BusinessObjects
{
    public class Settings : DpEntity
    {
        /// <summary>
        /// The settings values being persisted. All query builders and SubmitReader dereference it,
        /// so it must be set before they are called.
        /// </summary>
        public DpSettings setting;

        /// <summary>
        /// Unlike the document entity, this constructor has no default argument, so the caller
        /// passes the DpSettings explicitly. Name matches the table name used in the SQL.
        /// </summary>
        public Settings(DpSettings setting)
        {
            this.Name = "Settings";
            this.setting = setting;
        }

        public override string GetCreateQuery()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CREATE TABLE Settings(");
            sb.Append("");
            // SQLite assigns id, and the insert never writes it. The update addresses rows through
            // setting.SettingId instead.
            sb.Append("id integer primary key autoincrement,");
            // Integer and text columns alike receive whatever literal GetSqlValue produces for the
            // matching DpSettings member; the declared type only affects how SQLite stores that
            // literal.
            sb.Append("AutoSendToSEF integer,");
            sb.Append("AutoConvert integer,");
            sb.Append("InputPath text,");
            sb.Append("OutputPath text,");
            sb.Append("RememberUser integer,");
            sb.Append("FirstLogin integer,");
            sb.Append("Username text,");
            sb.Append("Password text,");
            sb.Append("DocFormat text,");
            sb.Append("OutgoingLocation text,");
            sb.Append("IncomingLocation text,");
            sb.Append("AutoConvertIncoming integer,");
            sb.Append("SefKey text,");
            sb.Append("Token text,");
            sb.Append("Package text,");
            sb.Append("OutSentFolder text,");
            sb.Append("OutNotSendFolder text,");
            sb.Append("OutConvertedFolder text,");
            sb.Append("ProcessedFolder text,");
            sb.Append("PdfFolder text,");
            sb.Append("OutDefaultPath text,");
            sb.Append("UBLInDefaultPath text,");
            sb.Append("UserInDefaultPath text,");
            sb.Append("AppId text");
            sb.Append(")");
            return sb.ToString();
        }

        public override string GetInsertQuery()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder colsPart = new StringBuilder();
            StringBuilder valsPart = new StringBuilder();

            // Columns and values are appended in matching pairs, each with a leading ", ". Keeping
            // each pair together is what keeps the nth column aligned with the nth value.
            colsPart.Append(", AutoSendToSEF");
            valsPart.Append(", " + GetSqlValue(setting.AutoSendToSEF));

            colsPart.Append(", AutoConvert");
            valsPart.Append(", " + GetSqlValue(setting.AutoConvert));

            colsPart.Append(", InputPath");
            valsPart.Append(", " + GetSqlValue(setting.InputPath));

            colsPart.Append(", OutputPath");
            valsPart.Append(", " + GetSqlValue(setting.OutputPath));

            colsPart.Append(", RememberUser");
            valsPart.Append(", " + GetSqlValue(setting.RememberUser));

            colsPart.Append(", FirstLogin");
            valsPart.Append(", " + GetSqlValue(setting.FirstLogin));

            colsPart.Append(", Username");
            valsPart.Append(", " + GetSqlValue(setting.Username));

            colsPart.Append(", Password");
            valsPart.Append(", " + GetSqlValue(setting.Password));

            colsPart.Append(", DocFormat");
            valsPart.Append(", " + GetSqlValue(setting.DocFormat));

            colsPart.Append(", OutgoingLocation");
            valsPart.Append(", " + GetSqlValue(setting.OutgoingLocation));

            colsPart.Append(", IncomingLocation");
            valsPart.Append(", " + GetSqlValue(setting.IncomingLocation));

            colsPart.Append(", AutoConvertIncoming");
            valsPart.Append(", " + GetSqlValue(setting.AutoConvertIncoming));

            colsPart.Append(", SefKey");
            valsPart.Append(", " + GetSqlValue(setting.SefKey));

            colsPart.Append(", Token");
            valsPart.Append(", " + GetSqlValue(setting.Token));

            colsPart.Append(", Package");
            valsPart.Append(", " + GetSqlValue(setting.Package));

            colsPart.Append(", OutSentFolder");
            valsPart.Append(", " + GetSqlValue(setting.OutSentFolder));

            colsPart.Append(", OutNotSendFolder");
            valsPart.Append(", " + GetSqlValue(setting.OutNotSendFolder));

            colsPart.Append(", OutConvertedFolder");
            valsPart.Append(", " + GetSqlValue(setting.OutConvertedFolder));

            colsPart.Append(", ProcessedFolder");
            valsPart.Append(", " + GetSqlValue(setting.ProcessedFolder));

            colsPart.Append(", PdfFolder");
            valsPart.Append(", " + GetSqlValue(setting.PdfFolder));

            colsPart.Append(", OutDefaultPath");
            valsPart.Append(", " + GetSqlValue(setting.OutDefaultPath));

            colsPart.Append(", UBLInDefaultPath");
            valsPart.Append(", " + GetSqlValue(setting.UBLInDefaultPath));

            colsPart.Append(", UserInDefaultPath");
            valsPart.Append(", " + GetSqlValue(setting.UserInDefaultPath));

            colsPart.Append(", AppId");
            valsPart.Append(", " + GetSqlValue(setting.AppId));

            // Substring(2) drops the first separator, so ", AutoSendToSEF, AutoConvert" becomes
            // "AutoSendToSEF, AutoConvert". If a pair were removed from only one list, the INSERT
            // would have mismatched column and value counts and SQLite would reject it.
            sb.AppendFormat("INSERT INTO Settings ({0}) VALUES ({1})", colsPart.ToString().Substring(2), valsPart.ToString().Substring(2));
            return sb.ToString();
        }

        public override string GetUpdateQuery()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder colsPart = new StringBuilder();

            // The update rewrites all twenty-four columns from the current DpSettings, so any
            // member left at its default in that object overwrites the stored value too.
            colsPart.Append(", AutoSendToSEF=" + GetSqlValue(setting.AutoSendToSEF));
            colsPart.Append(", AutoConvert=" + GetSqlValue(setting.AutoConvert));
            colsPart.Append(", InputPath=" + GetSqlValue(setting.InputPath));
            colsPart.Append(", OutputPath=" + GetSqlValue(setting.OutputPath));
            colsPart.Append(", RememberUser=" + GetSqlValue(setting.RememberUser));
            colsPart.Append(", FirstLogin=" + GetSqlValue(setting.FirstLogin));
            colsPart.Append(", Username=" + GetSqlValue(setting.Username));
            colsPart.Append(", Password=" + GetSqlValue(setting.Password));
            colsPart.Append(", DocFormat=" + GetSqlValue(setting.DocFormat));
            colsPart.Append(", OutgoingLocation=" + GetSqlValue(setting.OutgoingLocation));
            colsPart.Append(", IncomingLocation=" + GetSqlValue(setting.IncomingLocation));
            colsPart.Append(", AutoConvertIncoming=" + GetSqlValue(setting.AutoConvertIncoming));
            colsPart.Append(", SefKey=" + GetSqlValue(setting.SefKey));
            colsPart.Append(", Token=" + GetSqlValue(setting.Token));
            colsPart.Append(", Package=" + GetSqlValue(setting.Package));
            colsPart.Append(", OutSentFolder=" + GetSqlValue(setting.OutSentFolder));
            colsPart.Append(", OutNotSendFolder=" + GetSqlValue(setting.OutNotSendFolder));
            colsPart.Append(", OutConvertedFolder=" + GetSqlValue(setting.OutConvertedFolder));
            colsPart.Append(", ProcessedFolder=" + GetSqlValue(setting.ProcessedFolder));
            colsPart.Append(", PdfFolder=" + GetSqlValue(setting.PdfFolder));
            colsPart.Append(", OutDefaultPath=" + GetSqlValue(setting.OutDefaultPath));
            colsPart.Append(", UBLInDefaultPath=" + GetSqlValue(setting.UBLInDefaultPath));
            colsPart.Append(", UserInDefaultPath=" + GetSqlValue(setting.UserInDefaultPath));
            colsPart.Append(", AppId=" + GetSqlValue(setting.AppId));

            // The WHERE clause uses setting.SettingId, not this.id, so the target row follows the
            // DpSettings object. The id is concatenated into the text, and if it matches no row
            // nothing is updated.
            sb.AppendFormat("UPDATE Settings set {0} where id=" + setting.SettingId, colsPart.ToString().Substring(2));
            return sb.ToString();
        }

        public override void SubmitReader(SqliteDataReader reader)
        {
            // this.id comes from the id column, and DpSettings.SubmitReader reads the other
            // columns from the same current row. The reader must already be positioned on a row
            // before this call.
            this.id = reader.GetInt32(reader.GetOrdinal("id"));
            setting.SubmitReader(reader);
        }

        public override DpEntity GetInstance()
        {
            // Returns a blank Settings wrapping a new DpSettings, ready for SubmitReader to fill.
            return new Settings(new DpSettings());
        }
    }
}
