/*
 * Holds a date, a status code and a status message for one audit entry.
 */
namespace CalbeTra.Helpers
{
    public class AuditModel
    {
        public DateTime? Date { get; set; }
        public string? StatusCode { get; set; }
        public string? StatusMessage { get; set; }
    }
}
