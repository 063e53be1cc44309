/*
 * Maps one audit entry held in a DpAudit onto the SQLite table Audit. It produces CREATE, INSERT
 * and UPDATE statement text and fills the entry from a query row. Values are written inline
 * through the base class GetSqlValue. The column names used here must match the ones DpAudit reads
 * in its own SubmitReader.
 */
using NorneFen.Utils;
using Microsoft.Data.Sqlite;
using System.Text;

namespace NorneFen.BusinessObjects
{
    public class Audit : DpEntity
    {
        /// <summary>
        /// Held by reference. The query builders read its current properties each time they are
        /// called, so later changes show up in the next statement.
        /// </summary>
        public DpAudit audit;

        public Audit(DpAudit audit)
        {
            Name = "Audit";
            this.audit = audit;
        }

        public override string GetCreateQuery()
        {   StringBuilder query = new StringBuilder();
            query.Append("CREATE TABLE Audit(");
            query.Append("");
            query.Append("id integer primary key autoincrement,");
            query.Append("documentId integer,");
            query.Append("statusCode text,");
            query.Append("statusMessage text,");
            query.Append("deleted integer,");
            query.Append("documentType text,");
            query.Append("date bigint");
            query.Append(")");
            return query.ToString();
        }

        public override string GetInsertQuery()
        {
            StringBuilder strQuery = new StringBuilder();
            StringBuilder namesBuilder = new StringBuilder();
            StringBuilder valuesBuilder = new StringBuilder();
            // Every column and every value gets a leading ", " so no item needs a first-item
            // check. The [2..] slices below strip the first one, e.g. ", documentId, statusCode"
            // becomes "documentId, statusCode". The id column is left out so SQLite's
            // autoincrement assigns it.
            namesBuilder.Append(", documentId");
            valuesBuilder.Append(", " + GetSqlValue(audit.DocumentId));
            namesBuilder.Append(", statusCode");
            valuesBuilder.Append(", " + GetSqlValue(audit.StatusCode));
            namesBuilder.Append(", statusMessage");
            valuesBuilder.Append(", " + GetSqlValue(audit.StatusMessage));
            namesBuilder.Append(", deleted");
            valuesBuilder.Append(", " + GetSqlValue(audit.Deleted));
            namesBuilder.Append(", date");
            valuesBuilder.Append(", " + GetSqlValue(audit.Date));
            namesBuilder.Append(", documentType");
            valuesBuilder.Append(", " + GetSqlValue(audit.DocumentType));
            strQuery.AppendFormat("INSERT INTO Audit ({0}) VALUES ({1})",
                namesBuilder.ToString()[2..], valuesBuilder.ToString()[2..]);
            return strQuery.ToString();
        }

        public override string GetUpdateQuery()
        {
            StringBuilder strQuery = new StringBuilder();
            StringBuilder builder = new StringBuilder();
            builder.Append(", documentId=" + GetSqlValue(audit.DocumentId));
            builder.Append(", statusCode=" + GetSqlValue(audit.StatusCode));
            builder.Append(", statusMessage=" + GetSqlValue(audit.StatusMessage));
            builder.Append(", deleted=" + GetSqlValue(audit.Deleted));
            builder.Append(", date=" + GetSqlValue(audit.Date));
            builder.Append(", documentType=" + GetSqlValue(audit.DocumentType));
            // The row is chosen by the entry's own AuditId, not by the inherited id field that
            // SubmitReader sets.
            strQuery.AppendFormat("UPDATE Audit set {0} where id=" + audit.AuditId.ToString(), builder.ToString()[2..]);
            return strQuery.ToString();
        }

        /// <summary>
        /// The reader must sit on a current row that holds every Audit column. The base id is read
        /// here, and DpAudit then reads all the columns, id included, into its attributes.
        /// </summary>
        public override void SubmitReader(SqliteDataReader reader)
        {
            id = reader.GetInt32(reader.GetOrdinal("id"));
            audit.SubmitReader(reader);
        }

        /// <summary>
        /// Returns a fresh entity wrapped around an empty DpAudit, ready for SubmitReader to fill.
        /// </summary>
        public override DpEntity GetInstance()
        {
            return new Audit(new DpAudit());
        }
    }
}
