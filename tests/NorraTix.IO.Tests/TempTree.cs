using System;
using System.IO;

namespace NorraTix.IO.Tests
{
    /// <summary>
    /// A temporary folder for one test, removed when the test ends.
    /// </summary>
    public sealed class TempTree : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "norratix-" + Guid.NewGuid().ToString("N"));

        public TempTree(params string[] files)
        {
            Directory.CreateDirectory(Root);
            foreach (string file in files)
                Write(file, file);
        }

        public string this[string relative] => Path.Combine(Root, relative);

        /// <summary>Writes a file below the root, creating its folders, and returns its full path.</summary>
        public string Write(string relative, string content)
        {
            string path = this[relative];
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string Dir(string relative) => Directory.CreateDirectory(this[relative]).FullName;

        public string Read(string relative) => File.ReadAllText(this[relative]);

        public bool Exists(string relative) => File.Exists(this[relative]) || Directory.Exists(this[relative]);

        public void Dispose()
        {
            try { Directory.Delete(Root, true); }
            catch (IOException) { }
        }
    }
}
