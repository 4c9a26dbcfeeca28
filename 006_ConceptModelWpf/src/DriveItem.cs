using System.IO;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// A drive of the computer, browsed as its root folder.
    /// </summary>
    public class DriveItem : FolderItem
    {
        public DriveItem(string name, string fileSystemPath, DriveType driveType)
            : base(name, fileSystemPath)
        {
            DriveType = driveType;
        }

        public DriveType DriveType { get; set; }
    }
}
