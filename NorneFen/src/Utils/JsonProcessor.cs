/*
 * Parses JSON text into DpObject and DpArray trees with a hand-written tokenizer. GetToken walks
 * the string from pointer and returns one token per call: a single structural character, the
 * content of a quoted string, or a bare word. ParseObject and ParseArray call it recursively,
 * consuming tokens in order. Scalars are kept as strings, and only an unquoted null inside an
 * object becomes a real null, which is why GetToken records in isQuoted whether the last token was
 * quoted.
 */
using System;
using System.Linq;
using System.Text;

namespace NorneFen.Utils
{
    public class JsonProcessor
    {
        private readonly string jsonString;
        /// <summary>
        /// Index of the next unread character. It is shared by all parse methods, so each call
        /// continues where the previous one stopped.
        /// </summary>
        private int pointer;
        private bool isQuoted;

        public JsonProcessor(string jsonString)
        {
            this.jsonString = jsonString;
        }

        public static DpObject GetObjectFromJSON(string jsonString)
        {
            // Empty text gives null, while a null argument throws NullReferenceException from
            // Equals.
            if (jsonString.Equals("")) return null;
            JsonProcessor processor = new JsonProcessor(jsonString);
            // Input whose first token is not { yields null. This includes whitespace-only text,
            // for which GetToken returns null.
            if ("{".Equals(processor.GetToken()))
            {
                return processor.ParseObject();
            }
            return null;
        }

        public static DpArray GetArrayFromJSON(string jsonString)
        {
            if (jsonString.Equals("")) return null;
            JsonProcessor processor = new JsonProcessor(jsonString);
            if ("[".Equals(processor.GetToken()))
            {
                return processor.ParseArray();
            }
            return null;
        }

        /// <summary>
        /// Called after the opening { has been consumed. Trace for {"a": 1, "b": [x]}: key a,
        /// colon, bare 1 stopped before the comma, then , is read as next. Then key b, colon, and [
        /// hands off to ParseArray for x. Finally next is } and the loop ends.
        /// </summary>
        private DpObject ParseObject()
        {
            DpObject dpObject = new DpObject();

            string next = "";

            while(!next.Equals("}"))
            {
                // Keys may be quoted or bare. If the input ends here, GetToken returns null and
                // Equals throws NullReferenceException.
                string key = GetToken();
                if (key.Equals("}"))
                {
                    next = key;
                    continue;
                }

                string colon = GetToken();
                if (!colon.Equals(":"))
                {
                    throw new Exception("Bad syntax at " + pointer);
                }

                string token = GetToken();
                object value;
                if (token.Equals("{"))
                {
                    value = ParseObject();
                }
                else if (token.Equals("["))
                {
                    value = ParseArray();
                }
                else
                {
                    value = token;
                    // Any casing of an unquoted NULL becomes null, while "null" in quotes stays a
                    // string.
                    if(!isQuoted && token.ToUpper().Equals("NULL"))
                    {
                        value = null;
                    }
                }
                
                // The separator after each value is not checked: anything other than } continues
                // the loop. Repeated keys overwrite one another, keeping the last value.
                next = GetToken();
                dpObject.SetAttribute(key, value);
            }
            return dpObject;
        }

        /// <summary>
        /// Follows the same pattern as ParseObject without keys. Elements, a bare null included,
        /// are kept as token strings or nested trees.
        /// </summary>
        private DpArray ParseArray()
        {
            DpArray dpArray = new DpArray();
            string next = "";
            while(!next.Equals("]"))
            {
                string token = GetToken();
                if (token.Equals("]"))
                {
                    next = token;
                    continue;
                }

                object value;
                if (token.Equals("{"))
                {
                    value = ParseObject();
                }
                else if (token.Equals("["))
                {
                    value = ParseArray();
                }
                else
                {
                    value = token;
                }

                next = GetToken();
                dpArray.AddElement(value);
            }
            return dpArray;
        }

        private string GetToken()
        {
            if (pointer >= jsonString.Length) return null;

            StringBuilder current = new StringBuilder();
            char[] separators = new char[] { '{', '}', '[', ']', ',', ':' };
            char ch = jsonString[pointer];

            // Reaching the end while skipping whitespace returns null, which the callers receive
            // as the token.
            while (char.IsWhiteSpace(ch))
            {
                pointer++;
                if (pointer == jsonString.Length) return null;
                ch = jsonString[pointer];
            }

            isQuoted = false;

            if (ch == '"')
            {
                isQuoted = true;
                pointer++;
                do
                {
                    ch = jsonString[pointer];
                    if (ch == '\\')
                    {
                        pointer++;
                        ch = jsonString[pointer];
                        if (ch == '"')
                            current.Append(ch);
                        if (ch == 't')
                            current.Append('\t');
                        if (ch == 'r')
                            current.Append('\r');
                        if (ch == 'n')
                            current.Append('\n');
                        if (ch == '\\' || ch == '/')
                            current.Append(ch);
                        if (ch == 'b')
                            current.Append('\b');
                        if (ch == 'f')
                            current.Append('\f');
                        if (ch == 'u')
                        {
                            current.Append((char)Convert.ToInt32(jsonString.Substring(pointer + 1, 4), 16));
                            pointer += 4;
                        }
                    }
                    else if (ch == '"')
                    {
                        pointer++;
                        return current.ToString();
                    }
                    else
                    {
                        current.Append(ch);
                    }
                    pointer++;
                }
                while (pointer != jsonString.Length);
            }
            else if (separators.Contains(ch))
            {
                pointer++;
                return ch.ToString();
            }
            else
            {
                current.Append(ch);
                // Whitespace reached here has already been appended, hence the Trim. A separator
                // is not appended and pointer stays on it, so the next call returns it as its own
                // token.
                while (!char.IsWhiteSpace(ch) && !separators.Contains(ch))
                {
                    pointer++;
                    if (pointer == jsonString.Length) return current.ToString().Trim();
                    ch = jsonString[pointer];
                    if (!separators.Contains(ch)) current.Append(ch);
                }
                return current.ToString().Trim();
            }
            // Reached only when a quoted string runs to the end of the input without a closing
            // quote.
            return null;
        }

    }
}
