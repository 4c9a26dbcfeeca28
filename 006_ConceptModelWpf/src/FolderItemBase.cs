/*
 * Gives folder-like items a path that reads back without trailing slashes or backslashes. A bare
 * drive root such as C:\ keeps its backslash, and null or empty values pass through unchanged.
 */
using System.Text.RegularExpressions;

namespace Concept.Model.Wpf
{
    public abstract class FolderItemBase:FileSystemComponentList
    {
        private string _fileSystemPath;
        public string FileSystemPath 
        {
            get
            {
                if (string.IsNullOrEmpty(_fileSystemPath))
                    return _fileSystemPath;
                else if (Regex.IsMatch(_fileSystemPath, @"^[a-zA-Z]{1}:\\$"))
                    return _fileSystemPath;
                else
                    return _fileSystemPath.TrimEnd('\\', '/');
            }
            set { _fileSystemPath = value; }
        }
    }
}
