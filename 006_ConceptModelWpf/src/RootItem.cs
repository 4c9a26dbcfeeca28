/*
 * Tree root: once the base refresh succeeds, adds one DriveItem per system drive, using the
 * drive's root name as both name and path.
 */
using System.IO;

namespace Concept.Model.Wpf
{
    public class RootItem:FileSystemComponentList
    {        
        public override bool RefreshChildren()
        {
            bool result = base.RefreshChildren();
            if (result)            
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                    ChildrenComponents.Add(new DriveItem(driveInfo.Name, driveInfo.Name, driveInfo.DriveType));                
            return result;
        }       
    }
}
