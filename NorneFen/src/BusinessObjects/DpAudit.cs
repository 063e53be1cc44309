/*
 * Holds one audit entry as named attributes in the DpObject dictionary. Its typed properties use
 * the Audit table's column names as keys and are filled from a SQLite row. The Audit entity reads
 * these properties to build its INSERT and UPDATE statements.
 */
using NorneFen.Utils;
using Microsoft.Data.Sqlite;
using System.Data;

namespace NorneFen.BusinessObjects
{
    /// <summary>
    /// DpObject implementation of a single audit entry.
    /// </summary>
    public class DpAudit : DpObject
    {
        public DpAudit()
        {}

        public int? AuditId
        {
            // Getters unbox the stored object, so a value must be stored with the property's exact
            // type or be null. For example, a long kept under id makes this cast throw
            // InvalidCastException.
            get { return (int?)GetValue("id"); }
            set { SetValue("id", value); }
        }

        public int? DocumentId
        {
            get { return (int?)GetValue("documentId"); }
            set { SetValue("documentId", value); }
        }

        public string StatusCode
        {
            get { return (string)GetValue("statusCode"); }
            set { SetValue("statusCode", value); }
        }

        public string StatusMessage
        {
            get { return (string)GetValue("statusMessage"); }
            set { SetValue("statusMessage", value); }
        }

        public int? Deleted
        {
            get { return (int?)GetValue("deleted"); }
            set { SetValue("deleted", value); }
        }

        public long? Date
        {
            get { return (long?)GetValue("date"); }
            set { SetValue("date", value); }
        }

        public string DocumentType
        {
            get { return (string)GetValue("documentType"); }
            set { SetValue("documentType", value); }
        }

        internal void SubmitReader(SqliteDataReader reader)
        {
            // NULL integer columns become 0, while NULL text and date columns become null. A
            // read-back entry therefore never has a null id, documentId or deleted value.
            AuditId = reader.IsDBNull("id")? 0: reader.GetInt32(reader.GetOrdinal("id"));
            DocumentId = reader.IsDBNull("documentId")? 0: reader.GetInt32(reader.GetOrdinal("documentId"));
            StatusCode = reader.IsDBNull("statusCode") ? null : reader.GetString(reader.GetOrdinal("statusCode"));
            StatusMessage = reader.IsDBNull("statusMessage") ? null : reader.GetString(reader.GetOrdinal("statusMessage"));
            Deleted = reader.IsDBNull("deleted")? 0: reader.GetInt32(reader.GetOrdinal("deleted"));
            Date = reader.IsDBNull("date") ? null : reader.GetInt64(reader.GetOrdinal("date"));
            DocumentType = reader.IsDBNull("documentType") ? null : reader.GetString(reader.GetOrdinal("documentType"));
        }
    }
}
