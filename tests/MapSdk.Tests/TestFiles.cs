using System;
using System.IO;

namespace MapSdk.Tests
{
    /// <summary>
    /// Writes the small input files the tests read into a fresh folder per test class.
    /// </summary>
    public class TestFiles : IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "mapsdk-" + Guid.NewGuid().ToString("N"));

        public TestFiles()
        {
            Directory.CreateDirectory(Folder);
        }

        public string Write(string aName, string aText)
        {
            string path = Path.Combine(Folder, aName);
            File.WriteAllText(path, aText.Replace("\r\n", "\n"));
            return path;
        }

        public string Path_(string aName)
        {
            return Path.Combine(Folder, aName);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
