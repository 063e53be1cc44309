/*
 * Small static helpers: doubling quotes for SQL literals, turning a date string into a
 * Y*10000+M*100+D number, and splitting a file path into its name and folder.
 */
namespace NorneFen.Utils
{
    public class DpTools
    {
        internal static string EscapeQuotes(string sample)
        {
            return sample.Replace("'", "''");
        }

        public static int? DateToInt(string value)
        {
            try
            {
                // Reads digits at positions 0-3, 5-6 and 8-9 and skips the two separator positions
                // without checking them. For example, Y=12, M=3, D=4 gives 120304. Null, short or
                // non-numeric input ends in the catch and yields null.
                int Y = int.Parse(value.Substring(0, 4));
                int M = int.Parse(value.Substring(5, 2));
                int D = int.Parse(value.Substring(8, 2));
                return Y * 10000 + M * 100 + D;
            }
            catch
            {
                return null;
            }
        }


        public static void DetermineFileNameAndPath
        (
            string file,
            out string name,
            out string path
        )
        {
            int pos;

            pos = file.LastIndexOf('/');

            int posW;

            posW = file.LastIndexOf('\\');
            // The later of the last '/' and the last '\' wins, so "a/b\c.txt" gives name "c.txt"
            // and path "a/b\". With neither present, pos is -1, leaving the whole string as the
            // name and an empty path.
            if (posW > pos)
                pos = posW;

            name = file.Substring(pos + 1);
            path = file.Substring(0, pos + 1);
        }

    }
}
