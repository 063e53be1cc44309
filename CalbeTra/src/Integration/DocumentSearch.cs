/*
 * Holds document search criteria: table, number, type, sender or receiver, and a date range; type
 * and both dates may be null.
 */
using CalbeTra.Helpers;
using System;

namespace CalbeTra.Integration
{
    public class DocumentSearch
    {
        public string TableName { get; set; }
        public string DocumentNumber { get; set; }
        public DocType? Type { get; set; }
        public string SenderOrReceiver { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}
