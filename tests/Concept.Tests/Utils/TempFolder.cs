/*
 * Gives each test its own empty folder with a random name under the system temp path, and builds
 * file paths inside it. Dispose deletes the folder with its contents.
 */
using System;
using System.IO;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted on Dispose.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // The "N" GUID format is 32 hex digits without hyphens, which keeps the folder names
            // unique.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ConceptTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            // An IOException, such as one caused by a file still open, is ignored so the cleanup
            // does not fail the test.
            try
            {
                Directory.Delete(Path, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
