/*
 * Builds a lazily filled tree of file-system nodes: a root node lists the machine's drives, folder
 * nodes list their subdirectories, and shared-drive nodes list a computer's network shares as
 * folder nodes. Each RefreshChildren override calls the base refresh first and adds children only
 * when it returns true, passing that result back to the caller. A small user control moves focus
 * to its remote computer name editor once it has loaded.
 */
namespace Concept.Model.Wpf
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows;
    using Concept.Utils.Wpf;

    public abstract class FolderItemBase : FileSystemComponentList
    {
        private string _fileSystemPath;

        public string FileSystemPath
        {
            // For example, "C:\Temp\" becomes "C:\Temp" and "C:\" stays as it is, but "D:/" does
            // not match the pattern and becomes "D:".
            get
            {
                // A null or empty path is returned as it is.
                if (string.IsNullOrEmpty(_fileSystemPath))
                    return _fileSystemPath;
                // Drive roots such as "C:\" keep their slash; other paths lose trailing slashes.
                return Regex.IsMatch(_fileSystemPath, @"^[a-zA-Z]{1}:\\$") ? _fileSystemPath : _fileSystemPath.TrimEnd('\\', '/');
            }
            set { _fileSystemPath = value; }
        }
    }

    public class FolderItem : FolderItemBase
    {
        public FolderItem(string name, string fileSystemPath)
        {
            Name = name;
            FileSystemPath = fileSystemPath;
        }

        public override bool RefreshChildren()
        {
            // Short-circuiting means the directory is checked only after the base refresh
            // succeeds, and a missing directory gives false without any message.
            bool c = base.RefreshChildren() && Directory.Exists(FileSystemPath);
            if (c)
            {
                DirectoryInfo di = new DirectoryInfo(FileSystemPath);
                DirectoryInfo[] dis = null;
                // Only access and not-found errors are caught; each shows a message and makes the
                // refresh report false, while any other exception propagates to the caller.
                try
                {
                    dis = di.GetDirectories();
                }
                catch (UnauthorizedAccessException e)
                {
                    ConceptMessage.ShowError(e.Message,
                                             Utils.Intl.Text("Concept.Model.Wpf.FolderItem.UnauthorizedAccess",
                                                             "Unauthorized Access"));
                    c = false;
                }
                catch (DirectoryNotFoundException e)
                {
                    ConceptMessage.ShowError(e.Message,
                                             Utils.Intl.Text("Concept.Model.Wpf.FolderItem.NoDirectory",
                                                             "Directory not found"));
                    c = false;
                }

                // After a caught error dis is still null, so no children are added.
                if (dis != null)
                    foreach (DirectoryInfo innerDi in dis)
                        ChildrenComponents.Add(new FolderItem(innerDi.Name, innerDi.FullName));
            }

            return c;
        }
    }

    public class RootItem : FileSystemComponentList
    {
        public override bool RefreshChildren()
        {
            bool c = base.RefreshChildren();
            // Each drive becomes one DriveItem, and the drive name serves as both its label and
            // its path.
            if (c)
                foreach (DriveInfo di in DriveInfo.GetDrives())
                    ChildrenComponents.Add(new DriveItem(di.Name, di.Name, di.DriveType));

            return c;
        }
    }

    /// <summary>
    /// Represents the shared folder.
    /// 
    /// It is used to treat the shared drives (disks), not to access shared directory currently
    /// </summary>
    public class SharedDriveItem : FolderItemBase
    {
        private ShareType _shareType;

        public SharedDriveItem(string name, string fileSystemPath, ShareType shareType)
        {
            Name = name;
            FileSystemPath = fileSystemPath;
            ShareType = shareType;
        }

        /// <summary>
        /// Gets or sets the type of the share.
        /// </summary>
        /// <value>
        /// The type of the share.
        /// </value>
        public ShareType ShareType
        {
            get { return _shareType; }
            set { _shareType = value; }
        }

        public override bool RefreshChildren()
        {
            bool c = base.RefreshChildren();
            if (c)
            {
                // Shares are looked up by Name rather than FileSystemPath, and each folder takes
                // its path from the share's ToString().
                ShareCollection shares = ShareCollection.GetShares(Name);
                foreach (Share share in shares)
                    Add(new FolderItem(share.NetName, share.ToString()));
            }
            return c;
        }
    }
}

namespace Concept.Model.Wpf
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SharedFolderEdition.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    public partial class SharedFolderEdition : UserControl
    {
        public SharedFolderEdition()
        {
            InitializeComponent();
        }

        private void UserControlRemoteComputerLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on Loaded, so the name editor takes keyboard focus as soon as the control
            // appears.
            StringEditorRemoteComputerName.Focus();
        }
    }
}
