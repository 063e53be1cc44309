/*
 * Maps one outgoing document, held in a DpDokument, onto a row of the OdlazniDokumentUBL SQLite
 * table by building raw SQL text. GetCreateQuery defines the table. GetInsertQuery and
 * GetUpdateQuery write the wrapped document's fields as literals produced by the inherited
 * GetSqlValue, and SubmitReader copies a result row back into this entity and its DpDokument. The
 * same sixteen data columns are listed by hand in all three builders, so a column added or renamed
 * in one must be changed in the others and kept in step with DpDokument.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using NorneFen.Utils;

namespace NorneFen.BusinessObjects
{
    public class OdlazniDokumentUBL : DpEntity
    {
        /// <summary>
        /// The document whose fields are written and filled. Every query builder and SubmitReader
        /// dereferences it, so it must be non-null before they run.
        /// </summary>
        public DpDokument dokument;

        /// <summary>
        /// Name is set to the table name used in the SQL below. The default of null leaves dokument
        /// unset, which suits only callers that assign it before building a query or reading a row.
        /// </summary>
        public OdlazniDokumentUBL(DpDokument dokument = null)
        {
            this.Name = "OdlazniDokumentUBL";
            this.dokument = dokument;
        }

        public override string GetCreateQuery()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CREATE TABLE OdlazniDokumentUBL(");
            sb.Append("");
            // SQLite's autoincrement assigns id, and GetInsertQuery does not write it.
            // SubmitReader reads it back, and GetUpdateQuery uses it as the key.
            sb.Append("id integer primary key autoincrement,");
            sb.Append("sefId int,");
            sb.Append("docType int,");
            sb.Append("docNo text,");
            sb.Append("date int,");
            sb.Append("timeStamp bigint,");
            sb.Append("receiverTID text,");
            sb.Append("receiverName text,");
            sb.Append("archivePath text,");
            sb.Append("pdfArchivePath text,");
            sb.Append("convertedFilePath text,");
            sb.Append("fileName text,");
            sb.Append("statusCode int,");
            sb.Append("statusMsg text,");
            sb.Append("rejectionReason text,");
            sb.Append("deleted int, ");
            sb.Append("sent int");
            sb.Append(")");
            return sb.ToString();
        }

        public override string GetInsertQuery()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder colsPart = new StringBuilder();
            StringBuilder valsPart = new StringBuilder();

            // Each column and value is prefixed with ", " so entries can be appended the same way;
            // the leading separator is cut off when the statement is assembled.
            colsPart.Append(", sefId");
            valsPart.Append(", " + GetSqlValue(dokument.sefId));

            colsPart.Append(", docType");
            valsPart.Append(", " + GetSqlValue(dokument.docType));

            colsPart.Append(", docNo");
            valsPart.Append(", " + GetSqlValue(dokument.docNo));

            colsPart.Append(", date");
            valsPart.Append(", " + GetSqlValue(dokument.date));

            colsPart.Append(", timeStamp");
            valsPart.Append(", " + GetSqlValue(dokument.timeStamp));

            colsPart.Append(", receiverTID");
            valsPart.Append(", " + GetSqlValue(dokument.receiverTID));

            colsPart.Append(", receiverName");
            valsPart.Append(", " + GetSqlValue(dokument.receiverName));

            colsPart.Append(", archivePath");
            valsPart.Append(", " + GetSqlValue(dokument.archivePath));

            colsPart.Append(", pdfArchivePath");
            valsPart.Append(", " + GetSqlValue(dokument.pdfArchivePath));

            colsPart.Append(", convertedFilePath");
            valsPart.Append(", " + GetSqlValue(dokument.convertedFilePath));

            colsPart.Append(", fileName");
            valsPart.Append(", " + GetSqlValue(dokument.fileName));

            colsPart.Append(", statusCode");
            valsPart.Append(", " + GetSqlValue(dokument.statusCode));

            colsPart.Append(", statusMsg");
            valsPart.Append(", " + GetSqlValue(dokument.statusMsg));

            colsPart.Append(", rejectionReason");
            valsPart.Append(", " + GetSqlValue(dokument.rejectionReason));

            colsPart.Append(", deleted");
            valsPart.Append(", " + GetSqlValue(dokument.deleted));

            colsPart.Append(", sent");
            valsPart.Append(", " + GetSqlValue(dokument.sent));

            // Substring(2) strips the first ", ", so ", sefId, docType" becomes "sefId, docType".
            // The column and value lists are built pairwise so their positions stay aligned.
            sb.AppendFormat("INSERT INTO OdlazniDokumentUBL ({0}) VALUES ({1})", colsPart.ToString().Substring(2), valsPart.ToString().Substring(2));
            return sb.ToString();
        }

        public override string GetUpdateQuery()
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder colsPart = new StringBuilder();

            // Every column is overwritten with the current DpDokument value, so an update writes
            // the whole row rather than only changed fields.
            colsPart.Append(", sefId=" + GetSqlValue(dokument.sefId));
            colsPart.Append(", docType=" + GetSqlValue(dokument.docType));
            colsPart.Append(", docNo=" + GetSqlValue(dokument.docNo));
            colsPart.Append(", date=" + GetSqlValue(dokument.date));
            colsPart.Append(", timeStamp=" + GetSqlValue(dokument.timeStamp));
            colsPart.Append(", receiverTID=" + GetSqlValue(dokument.receiverTID));
            colsPart.Append(", receiverName=" + GetSqlValue(dokument.receiverName));
            colsPart.Append(", archivePath=" + GetSqlValue(dokument.archivePath));
            colsPart.Append(", pdfArchivePath=" + GetSqlValue(dokument.pdfArchivePath));
            colsPart.Append(", convertedFilePath=" + GetSqlValue(dokument.convertedFilePath));
            colsPart.Append(", fileName=" + GetSqlValue(dokument.fileName));
            colsPart.Append(", statusCode=" + GetSqlValue(dokument.statusCode));
            colsPart.Append(", statusMsg=" + GetSqlValue(dokument.statusMsg));
            colsPart.Append(", rejectionReason=" + GetSqlValue(dokument.rejectionReason));
            colsPart.Append(", deleted=" + GetSqlValue(dokument.deleted));
            colsPart.Append(", sent=" + GetSqlValue(dokument.sent));

            // The row is chosen by this.id, which SubmitReader fills from the id column. If no row
            // has that id, the UPDATE changes nothing.
            sb.AppendFormat("UPDATE OdlazniDokumentUBL set {0} where id=" + this.id, colsPart.ToString().Substring(2));
            return sb.ToString();
        }

        public override void SubmitReader(SqliteDataReader reader)
        {
            // The entity keeps the row id itself and hands the remaining columns to
            // DpDokument.SubmitReader, which reads from the same current row.
            this.id = reader.GetInt32(reader.GetOrdinal("id"));
            dokument.SubmitReader(reader);
        }

        public override DpEntity GetInstance()
        {
            // A fresh entity with its own empty DpDokument, so a later SubmitReader call has an
            // object to populate.
            return new OdlazniDokumentUBL(new DpDokument());
        }
    }
}
