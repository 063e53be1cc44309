/*
 * Pairs a file path with a success flag that callers can set.
 */
namespace NorneFen
{
   class DpFileShell
   {
      private string path;
      private bool success;

      public DpFileShell(string path)
      {
         this.path = path;
      }

      public bool Success { get => success; set => success = value; }
   }
}
