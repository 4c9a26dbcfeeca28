/*
 * Models one directory in a browsable tree whose children are filled on demand. RefreshChildren
 * first defers to the base, then lists only the immediate subdirectories and adds a FolderItem for
 * each. Deeper levels load only when their own refresh runs.
 */
using System;
using System.IO;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Model.Wpf
{
    public class FolderItem:FolderItemBase
    {
        public FolderItem(string name, string fileSystemPath)
        {
            Name = name;
            FileSystemPath = fileSystemPath;
        }
        
        public override bool RefreshChildren()
        {
            // Stops without touching the disk when the base refuses or the directory has vanished.
            bool result = base.RefreshChildren() && Directory.Exists(FileSystemPath);
            if (result)
            {
                var info = new DirectoryInfo(FileSystemPath);                
                DirectoryInfo[] directories=null;
                
                try
                {
                    directories = info.GetDirectories();
                }
                catch (UnauthorizedAccessException e)
                {
                    // An access or not-found error is shown to the user and makes the result
                    // false; directories stays null, so no children are added.
                    ConceptMessage.ShowError(e.Message, Intl.Text("Concept.Model.Wpf.FolderItem.UnauthorizedAccess", "Unauthorized Access"));
                    result = false;
                }
                catch (DirectoryNotFoundException e)
                {
                    ConceptMessage.ShowError(e.Message, Intl.Text("Concept.Model.Wpf.FolderItem.NoDirectory", "Directory not found"));
                    result = false;
                }
                
                if(directories!=null)
                    foreach (var subInfo in directories)
                        ChildrenComponents.Add(new FolderItem(subInfo.Name, subInfo.FullName));
            }            
            return result;
        }
    }
}
