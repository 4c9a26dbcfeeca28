using System;
using System.IO;

namespace Concept.Tests.Components
{
    /// <summary>A fresh folder under the system temp folder for one test.</summary>
    static class TestFolder
    {
        public static string Create()
        {
            var path = Path.Combine(Path.GetTempPath(), "Concept.Tests.Components", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
