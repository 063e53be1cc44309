/*
 * Base class for table-backed entities. Subclasses override the query builders and SubmitReader.
 * The base supplies a DELETE by id and GetSqlValue, which turns values into SQL literal text.
 */
using Microsoft.Data.Sqlite;

namespace NorneFen.Utils
{
    public class DpEntity
    {
        public string Name;
        public int? id = null;

        public virtual string GetCreateQuery()
        {
            return null;
        }

        public virtual string GetInsertQuery()
        {
            return null;
        }

        public virtual string GetUpdateQuery()
        {
            return null;
        }

        public virtual string GetDeleteQuery()
        {
            // Name is used directly as the table name in this statement, so it must equal the
            // table's name.
            return "DELETE  from " + Name + " WHERE id=" + id;
        }

        /// <summary>
        /// Strings are wrapped in single quotes with embedded quotes doubled by
        /// DpTools.EscapeQuotes, so it's becomes 'it''s'. A boxed int? arrives as an int or as
        /// null, so nullable properties fall into the null, int or long branches.
        /// </summary>
        protected static string GetSqlValue(object sample)
        {
            if (sample == null)
            {
                return "null";
            }
            else if (sample is string)
            {
                return "'" + DpTools.EscapeQuotes((string)sample) + "'";
            }
            else if (sample is int)
            {
                return sample.ToString();
            }
            else if (sample is long)
            {
                return sample.ToString();
            }
            else
            {
                return "!";
            }
        }

        public virtual void SubmitReader(SqliteDataReader reader)
        {

        }

        public virtual DpEntity GetInstance()
        {
            return null;
        }
    }
}
