/*
 * Stores named values in a public string-keyed dictionary and reads absent names as null. ToString
 * renders the values as JSON-style text. The set methods add or overwrite a key, and typed helpers
 * read values back as a string or a DpArray.
 */
using System.Collections.Generic;
using System.Text;

namespace NorneFen.Utils
{
    public class DpObject
    {
        public bool SetAttribute(string name, object value)
        {
            // Adds or overwrites, so a repeated name keeps the last value. It always returns true.
            if (attributes.ContainsKey(name))
                attributes[name] = value;
            else
                attributes.Add(name, value);
            return true;
        }

        public object GetValue(string name)
        {
            if (attributes.ContainsKey(name))
                return attributes[name];
            return null;
        }

        public void SetValue(string name, object value)
        {
            if (attributes.ContainsKey(name))
            {
                attributes[name] = value;
            }
            else
            {
                attributes.Add(name, value);
            }
        }

        public string GetString(string name)
        {
            object attr = GetValue(name);
            if(attr == null) return null;
            else return attr.ToString();
        }

        public DpArray GetArray(string name)
        {
            // Throws InvalidCastException if the stored value is not a DpArray. A missing name
            // gives null.
            return (DpArray)GetValue(name);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            string comma = "";
            sb.AppendLine("{");
            // Each entry after the first gets a comma in front. For example, attributes a=1 and
            // b="x" give the lines "a" : 1 and ,"b" : "x" between the braces.
            foreach (KeyValuePair<string, object> el in attributes)
            {
                sb.AppendLine(string.Format("{0}\"{1}\" : {2}", comma, el.Key, JSONValue(el.Value)));
                comma = ",";}
            sb.Append("}");
            return sb.ToString();
        }

        private string JSONValue(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string)
            {
                // Backslashes are doubled before quotes are escaped. The reverse order would
                // double the backslash just added in front of each quote.
                return "\"" + value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            return value.ToString();
        }

        public Dictionary<string, object> attributes = new Dictionary<string, object>();
    }
}
