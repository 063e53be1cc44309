/*
 * Shifts characters within the 95 printable ASCII codes that start at space, deriving the shift
 * from the sum of a username's characters. DecodedValueFromAppConfig undoes the shift on the
 * password held in the static Settings. Settings must therefore be assigned before
 * DecodedValueFromAppConfig is called.
 */
using NorneFen.BusinessObjects;

namespace NorneFen.Utils
{
    class CeasarCipher
    {
        public static DpSettings Settings
        {
            get;
            set;
        }

        private static char cipher(char ch, int key)
        {
            char firstChar = ' ';

            // Example: 'A' (65) with key 3 gives (65+3-32)%95+32 = 68, which is 'D'.
            return (char)((ch + key - firstChar) % 95 + firstChar);
        }

        public static string Encipher(string input, int key)
        {
            string output = string.Empty;

            foreach (char ch in input)
                output += cipher(ch, key).ToString();

            return output;
        }

        public static string Decipher(string input, int key)
        {
            // Shifting again by 95 - key completes a full cycle of 95, so each printable character
            // returns to its start.
            return Encipher(input, 95 - key);
        }

        public static int MakeKeyFromUserName(string userName)
        {
            int key = 0;

            foreach (char oneChar in userName.ToCharArray())
            {
                key += oneChar;
            }
            // For example, "ab" sums to 97+98 = 195, and 195 % 94 gives key 7.
            return key % 94;
        }

        public static string DecodedValueFromAppConfig(string keyFromAppConfig)
        {
            string encoded = Settings.Password;

            int key = MakeKeyFromUserName(Settings.Username);

            return Decipher(encoded, key);
        }
    }
}
