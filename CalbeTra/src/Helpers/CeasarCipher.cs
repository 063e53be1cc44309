/*
 * Shifts each character around the 95 printable ASCII codes that start at space, keyed by a
 * user-name sum, to decode the password held in the static Settings, which must be assigned before
 * DecodedValueFromAppConfig runs.
 */
using NorneFen.BusinessObjects;

namespace CalbeTra.Helpers
{
    internal class CeasarCipher
    {
        public static DpSettings Settings { get; set; }

        private static char cipher(char ch, int key)
        {
            char start = ' ';  //space

            // Example: 'A' (65) with key 3 gives (65+3-32)%95+32 = 68, which is 'D'.
            return (char)((ch + key - start) % 95 + start);  //printable characters
        }  //cipher

        public static string Encipher(string input, int key)
        {
            string output = string.Empty;

            foreach (char ch in input)
                output += cipher(ch, key);
            return output;
        }  //Encipher

        public static string Decipher(string input, int key)
        {
            // Key 3 shifts by 92, so 'D' gives (68+92-32)%95+32 = 65, which is 'A' again.
            return Encipher(input, (95 - key));
        }  //Decipher

        public static int MakeKeyFromUserName(string userName)
        {
            int key = 0;
            foreach (char ch in userName.ToCharArray())
                key += ch;

            return key % 94;
        }

        public static string DecodedValueFromAppConfig(string keyFromAppConfig)
        {
            var appSettingValue = Settings.Password;
            var key = MakeKeyFromUserName(Settings.Username);
            var decodedValue = Decipher(appSettingValue, key);

            return decodedValue;
        }
    }
}
