/*
 * Maps a DpDokument onto the SQLite table DolazniDokumentUBL. It builds the table's CREATE
 * statement and builds INSERT and UPDATE statements, with each field written inline by the base
 * class GetSqlValue. It also reads a query row back into the entity and its DpDokument. The
 * inherited id comes from the row, while every other column is handled by the wrapped DpDokument,
 * so the column names listed here and the ones DpDokument reads must stay in step. An UPDATE
 * targets the row whose id was filled, which happens in SubmitReader.
 */
using NorneFen.Utils;
using Microsoft.Data.Sqlite;

namespace NorneFen.BusinessObjects
{
    public class DolazniDokumentUBL : DpEntity
    {
        /// <summary>
        /// Held by reference. The query builders read its fields at the moment they are called, so
        /// later changes to it show up in the next statement.
        /// </summary>
        public DpDokument dokument;

        /// <summary>
        /// The parameter defaults to null. The Get*Query methods and SubmitReader dereference it,
        /// so an entity built without a document throws NullReferenceException there until one is
        /// assigned.
        /// </summary>
        public DolazniDokumentUBL(DpDokument dokument = null)
        {
            Name = "DolazniDokumentUBL";
            this.dokument = dokument;
        }

        /// <summary>
        /// Column order here need not match the INSERT, because the INSERT names each column.
        /// Adding a field means changing this statement, both builders and the DpDokument reader
        /// together.
        /// </summary>
        public override string GetCreateQuery()
        {   System.Text.StringBuilder strQuery = new System.Text.StringBuilder();
            strQuery.Append("CREATE TABLE DolazniDokumentUBL(");
            strQuery.Append("");
            strQuery.Append("id integer primary key autoincrement,");
            strQuery.Append("sefId int,");
            strQuery.Append("docType int,");
            strQuery.Append("docNo text,");
            strQuery.Append("date int,");
            strQuery.Append("timeStamp bigint,");
            strQuery.Append("senderTID text,");
            strQuery.Append("senderName text,");
            strQuery.Append("archivePath text,");
            strQuery.Append("pdfArchivePath text,");
            strQuery.Append("convertedFilePath text,");
            strQuery.Append("fileName text,");
            strQuery.Append("statusCode int,");
            strQuery.Append("statusMsg text,");
            strQuery.Append("rejectionReason text,");
            strQuery.Append("deleted int, ");
            strQuery.Append("sent int");
            strQuery.Append(")");
            return strQuery.ToString();
        }

        public override string GetInsertQuery()
        {
            System.Text.StringBuilder strQuery = new System.Text.StringBuilder();
            System.Text.StringBuilder namesBuilder = new System.Text.StringBuilder();
            System.Text.StringBuilder valuesBuilder = new System.Text.StringBuilder();
            // Each of the sixteen name/value pairs starts with ", " so all are handled alike. The
            // [2..] slices below remove the leading separator from both lists. The id column is
            // left out so autoincrement assigns it.
            namesBuilder.Append(", sefId");
            valuesBuilder.Append(", " + GetSqlValue(dokument.sefId));
            namesBuilder.Append(", docType");
            valuesBuilder.Append(", " + GetSqlValue(dokument.docType));
            namesBuilder.Append(", docNo");
            valuesBuilder.Append(", " + GetSqlValue(dokument.docNo));
            namesBuilder.Append(", date");
            valuesBuilder.Append(", " + GetSqlValue(dokument.date));
            namesBuilder.Append(", timeStamp");
            valuesBuilder.Append(", " + GetSqlValue(dokument.timeStamp));
            namesBuilder.Append(", senderTID");
            valuesBuilder.Append(", " + GetSqlValue(dokument.senderTID));
            namesBuilder.Append(", senderName");
            valuesBuilder.Append(", " + GetSqlValue(dokument.senderName));
            namesBuilder.Append(", archivePath");
            valuesBuilder.Append(", " + GetSqlValue(dokument.archivePath));
            namesBuilder.Append(", pdfArchivePath");
            valuesBuilder.Append(", " + GetSqlValue(dokument.pdfArchivePath));
            namesBuilder.Append(", convertedFilePath");
            valuesBuilder.Append(", " + GetSqlValue(dokument.convertedFilePath));
            namesBuilder.Append(", fileName");
            valuesBuilder.Append(", " + GetSqlValue(dokument.fileName));
            namesBuilder.Append(", statusCode");
            valuesBuilder.Append(", " + GetSqlValue(dokument.statusCode));
            namesBuilder.Append(", statusMsg");
            valuesBuilder.Append(", " + GetSqlValue(dokument.statusMsg));
            namesBuilder.Append(", rejectionReason");
            valuesBuilder.Append(", " + GetSqlValue(dokument.rejectionReason));
            namesBuilder.Append(", deleted");
            valuesBuilder.Append(", " + GetSqlValue(dokument.deleted));
            namesBuilder.Append(", sent");
            valuesBuilder.Append(", " + GetSqlValue(dokument.sent));
            strQuery.AppendFormat("INSERT INTO DolazniDokumentUBL ({0}) VALUES ({1})",
                namesBuilder.ToString()[2..], valuesBuilder.ToString()[2..]);
            return strQuery.ToString();
        }

        public override string GetUpdateQuery()
        {
            System.Text.StringBuilder strQuery = new System.Text.StringBuilder();
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(", sefId=" + GetSqlValue(dokument.sefId));
            builder.Append(", docType=" + GetSqlValue(dokument.docType));
            builder.Append(", docNo=" + GetSqlValue(dokument.docNo));
            builder.Append(", date=" + GetSqlValue(dokument.date));
            builder.Append(", timeStamp=" + GetSqlValue(dokument.timeStamp));
            builder.Append(", senderTID=" + GetSqlValue(dokument.senderTID));
            builder.Append(", senderName=" + GetSqlValue(dokument.senderName));
            builder.Append(", archivePath=" + GetSqlValue(dokument.archivePath));
            builder.Append(", pdfArchivePath=" + GetSqlValue(dokument.pdfArchivePath));
            builder.Append(", convertedFilePath=" + GetSqlValue(dokument.convertedFilePath));
            builder.Append(", fileName=" + GetSqlValue(dokument.fileName));
            builder.Append(", statusCode=" + GetSqlValue(dokument.statusCode));
            builder.Append(", statusMsg=" + GetSqlValue(dokument.statusMsg));
            builder.Append(", rejectionReason=" + GetSqlValue(dokument.rejectionReason));
            builder.Append(", deleted=" + GetSqlValue(dokument.deleted));
            builder.Append(", sent=" + GetSqlValue(dokument.sent));
            // The row is chosen by the inherited id, which SubmitReader sets. Values go into the
            // text as literals, with strings quote-escaped by GetSqlValue.
            strQuery.AppendFormat("UPDATE DolazniDokumentUBL set {0} where id=" + this.id, builder.ToString()[2..]);
            return strQuery.ToString();
        }

        /// <summary>
        /// The reader must sit on a current row that has an id column. The remaining columns are
        /// read by DpDokument into the wrapped document.
        /// </summary>
        public override void SubmitReader(SqliteDataReader reader)
        {
            id = reader.GetInt32(reader.GetOrdinal("id"));
            dokument.SubmitReader(reader);
        }

        /// <summary>
        /// Supplies a fresh entity with its own empty DpDokument, so SubmitReader has a target to
        /// fill.
        /// </summary>
        public override DpEntity GetInstance()
        {
            return new DolazniDokumentUBL(new DpDokument());
        }
    }
}
