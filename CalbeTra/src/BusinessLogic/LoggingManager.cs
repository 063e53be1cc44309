/*
 * Appends one line per call to Log.txt in a fixed folder, creating the folder first if it is
 * missing; the file is opened and closed on every call.
 */
using CalbeTra.Helpers;
using System;
using System.IO;

namespace CalbeTra.BusinessLogic
{
    public class LoggingManager
    {
        readonly string path = @"C:\Belmerex";

        public void Log(string type, string method, string message, LogType logType)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            using StreamWriter w = File.AppendText(Path.Combine(path, "Log.txt"));
            // Each line holds the time, the level name, then type.method and the message; hh is a
            // 12-hour clock, so tt is what separates morning from evening.
            w.WriteLine("{0}: *** {1} *** {2}.{3} - {4}", DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss.tt"), Enum.GetName(typeof(LogType), logType), type, method, message);
        }
    }
}
