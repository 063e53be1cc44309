// Stand-in for the Windows Script Host COM library: WshShell.CreateShortcut and IWshShortcut, the
// members that the program calls. Save writes the shortcut file holding its target as plain text.
namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink) => new WshShortcut(pathLink);

        private class WshShortcut : IWshShortcut
        {
            private readonly string pathLink;

            public WshShortcut(string pathLink)
            {
                this.pathLink = pathLink;
            }

            public string IconLocation { get; set; }
            public string TargetPath { get; set; }

            public void Save() => File.WriteAllText(pathLink, "[InternetShortcut]\nURL=file://" + TargetPath + "\nIconFile=" + IconLocation + "\n");
        }
    }
}
