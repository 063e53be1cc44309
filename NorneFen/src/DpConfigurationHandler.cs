/*
 * Holds name/value options read from a text file and hands them out by name; Load must succeed, or
 * SubmitConfig be called, before GetValue, which otherwise throws.
 */
using NorneFen.Utils;

namespace NorneFen
{
    internal class DpConfigurationHandler
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        private string filepath;
        private bool isLoaded = false;

        /// <summary>
        /// Throws both when nothing is loaded and when the name is absent, so callers never get
        /// null back.
        /// </summary>
        internal string GetValue(string v)
        {
            if (!isLoaded)
            {
                throw new Exception("Configuration is not loaded");
            }
            if (!options.TryGetValue(v, out var value))
            {
                throw new Exception("Value from option "+v+" could not be retreived");
            }
            return value;
        }

        public DpConfigurationHandler(string filepath = null)
        {
            this.filepath = filepath;
        }

        internal bool Load()
        {
            if (isLoaded)
            {
                return false;
            }
            var lines = File.ReadAllLines(filepath);
            foreach (var line in lines)
            {
                if (!line.Trim().StartsWith("#"))
                {
                    // Splits on the first colon only, so "port: 80:1" gives name "port" and value
                    // "80:1"; lines with no colon are skipped, and a repeated name makes Add throw
                    // before isLoaded is set.
                    int index = line.IndexOf(':');
                    if (index != -1)
                    {
                        var name = line.Substring(0, index).Trim();
                        var value = line.Substring(index + 1).Trim();
                        options.Add(name, value);
                    }
                }
            }
            isLoaded = true;
            return true;
        }

        internal void SubmitConfig(DpObject config)
        {
            isLoaded = true;
        }
    }
}
