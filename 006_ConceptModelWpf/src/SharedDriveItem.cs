/*
 * Represents a computer whose network shares act as its children. Refreshing looks up the shares
 * by the item's Name and adds each one as a FolderItem, so browsing continues through ordinary
 * folders.
 */
namespace Concept.Model.Wpf
{
    public class SharedDriveItem: FolderItemBase
    {
        public SharedDriveItem(string name, string fileSystemPath, ShareType shareType)
        {
            Name = name;
            FileSystemPath = fileSystemPath;
            ShareType = shareType;
        }

        public ShareType ShareType { get; set; }

        public override bool RefreshChildren()
        {
            bool result = base.RefreshChildren();
            if (result)
            {
                ShareCollection shares = ShareCollection.GetShares(Name);
                // Each share's display name becomes the child's name, and its string form becomes
                // the child's path.
                foreach (Share share in shares)
                    Add(new FolderItem(share.NetName, share.ToString()));
            }

            return result;
        }

    }
}
