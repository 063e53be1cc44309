/*
 * Severity passed to LoggingManager.Log and written into each line by its member name.
 */
namespace CalbeTra.Helpers
{
    public enum LogType
    {
        Error = 0,
        Debug = 1,
        Info = 2
    }
}
