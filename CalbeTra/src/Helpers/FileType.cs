/*
 * Marks a document as outgoing or incoming; Outgoing is 0, so it is the default.
 */
namespace CalbeTra.Helpers
{
    public enum FileType
    {
        Outgoing = 0,
        Incoming = 1
    }
}
