using System;
using System.IO;
using System.Windows;
using Concept.Utils;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Provide functionality to select and open a shared network folder.
    /// </summary>
    public class ObjectTreeExplorerFile : ObjectTreeExplorerBase
    {
        /// <summary>
        /// SelectedPath binds two-way by default, and every change is routed to
        /// OnSelectedPathChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty = DependencyProperty.Register("SelectedPath", typeof(string), typeof(ObjectTreeExplorerFile), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (s, e) => (s as ObjectTreeExplorerFile).OnSelectedPathChanged(e)));
        public static readonly DependencyProperty IsNetworkVisibleProperty = DependencyProperty.Register("IsNetworkVisible", typeof(bool), typeof(ObjectTreeExplorerFile), new UIPropertyMetadata(false));
        public static readonly DependencyProperty HomeDirectoryProperty = DependencyProperty.Register("HomeDirectory", typeof(string), typeof(ObjectTreeExplorerFile), new PropertyMetadata(""));
    
        #region SelectedPath property

        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }
        // Indicate that the SelectedPath has been modified last in the treeview selection.
        // For seting the SelectedPath property needs to avoid cross reset of it.
        private bool _selectedPathInnerModified = false;
        #endregion SelectedPath property

        #region IsNetworkVisible property

        public bool IsNetworkVisible
        {
            get { return (bool)GetValue(IsNetworkVisibleProperty); }
            set { SetValue(IsNetworkVisibleProperty, value); }
        }
        #endregion IsNetworkVisible property

        #region HomeDirectory

        public string HomeDirectory
        {
            get { return (string)GetValue(HomeDirectoryProperty); }
            set { SetValue(HomeDirectoryProperty, value); }
        }
        #endregion HomeDirectory
    
        #region constructors

        static ObjectTreeExplorerFile()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectTreeExplorerFile), new FrameworkPropertyMetadata(typeof(ObjectTreeExplorerFile)));
        }
        public ObjectTreeExplorerFile()
        {
            this.Loaded += TouchFolderPicker_Loaded;
            HomeDirectory = ConceptUtilsUtils.ApplicationDataPath;
        }
        #endregion constructors

        #region CommandSelectItem

        protected override bool CanSelectItem(ConceptElement item)
        {
            return true;
        }
        protected override void SelectItem(ConceptElement item)
        {
            // The selection and path are only committed when the item's children refresh
            // successfully. Otherwise the current selection stays as it is.
            if (((FileSystemComponent)item).RefreshChildren())
            {
                SelectedItem = item;
                if (SelectedItem is FolderItemBase)
                {
                    // The flag tells OnSelectedPathChanged that this change came from inside the
                    // control. Without it, SetNewPath would run, clear the history and select the
                    // item again.
                    _selectedPathInnerModified = true;
                    SelectedPath = ((FolderItemBase) SelectedItem).FileSystemPath;
                    _selectedPathInnerModified = false;
                }
            }
        }

        #endregion CommandSelectItem

        #region CommandBrowseBack

        // Use ancestor's code

        #endregion CommandBrowseBack

        #region CommandBrowseHome

        protected override bool CanBrowseHome
        {
            get { return true; }
        }

        protected override void BrowseHome()
        {
            // Does nothing when already at home. Otherwise it selects home and leaves network
            // browsing, so Up goes to the RootItem rather than a server.
            if (SelectedPath != HomeDirectory)
            {
                // One  way to set the selectedItem.
                this.SelectItem(new FolderItem("HomeDirectoryPath", HomeDirectory));
                // Ensure that the Path is not shore of network folder explorer's history.
                _isBrowsingNetwork = false;
            }
        }
        #endregion CommandBrowseHome

        #region CommandBrowseUp

        protected override bool CanBrowseUp
        {
            // Up is disabled on the RootItem and at a server root. For example, at "\\srv\docs"
            // the server root is "\\srv", so Up is allowed, but at "\\srv" it is not.
            get { return !(SelectedItem is RootItem) && SelectedPath != GetServerRootPath(SelectedPath); }
        }
        protected override void BrowseUp()
        {
            // Directory.GetParent returns null at a drive root or a share root such as
            // "\\srv\docs". In that case, network browsing goes to the server ("\\srv") and local
            // browsing goes to the RootItem.
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                // Go to upper path.
                DirectoryInfo directoryInfo = Directory.GetParent(SelectedPath);
                // If the directory Info could be retrieved (we are not at the home or root folder of all..
                if (null != directoryInfo)
                {
                    // Create a fake item. And select it.
                    SelectItem(new FolderItem(directoryInfo.Name, directoryInfo.FullName));
                }
                else
                {
                    if (!_isBrowsingNetwork)
                        SelectItem(new RootItem());
                    else
                        SetNewPath(GetServerRootPath(SelectedPath));
                }
            }
        }
        #endregion CommandBrowseUp

        private void TouchFolderPicker_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts at HomeDirectory when nothing was bound. Setting the property runs
            // OnSelectedPathChanged, which selects the folder.
            if (string.IsNullOrEmpty(SelectedPath))
            {
                SelectedPath = HomeDirectory;
            }
        }
        
        private void OnSelectedPathChanged(DependencyPropertyChangedEventArgs e)
        {
            // When setting the path not from the treeview..
            if (!_selectedPathInnerModified)
            {
                // A null path falls back to the home directory.
                if (null == SelectedPath)
                {
                    SetNewPath(HomeDirectory);
                }
                else
                    SetNewPath(SelectedPath);
            }
        }

        /// <summary>
        /// Any path set from outside starts a new history, so Back cannot return to items from
        /// before the jump.
        /// </summary>
        void SetNewPath(string fileSystemPath)
        {
            // Known value : Network path beging with "\\".
            _isBrowsingNetwork = fileSystemPath.IndexOf(@"\\") == 0;
            // Paths starting with "\\" are UNC paths and open as a shared drive named after the
            // server. For example, "\\srv\docs" opens as "srv".
            if (!_isBrowsingNetwork)
            {
                // Create a fake item. And select it.
                this.SelectItem(new FolderItem(@"appNode", fileSystemPath));
            }
            else
            {
                this.SelectItem(new SharedDriveItem(GetServerRootName(fileSystemPath), fileSystemPath, ShareType.Disk));
            }
            // Clean the history of previous item selection, after selecting, as the selection
            // records the item it leaves.
            this.PreviousItems.Clear();
        }
        
        // Indicatte that the current selected item is browsed in its host space.
        // Taht means that the "back household" is multi purpuse.
        private bool _isBrowsingNetwork = false;

        /// <summary>
        /// Example: "\\srv\docs\a" gives "\\srv".
        /// </summary>
        string GetServerRootPath(string networkPath)
        {
            return @"\\" + GetServerRootName(networkPath);
        }
        /// <summary>
        /// Returns the first non-empty segment of a UNC path. Splitting "\\srv\docs" gives "", "",
        /// "srv", "docs", so the result is "srv". Paths that are null or not UNC give string.Empty.
        /// </summary>
        string GetServerRootName(string networkPath)
        {
            // retrieve server name.
            string serverName = string.Empty;
            if (!string.IsNullOrEmpty(networkPath) && networkPath.IndexOf(@"\\") == 0)
            {
                string[] chunks = networkPath.Split(new [] { '\\'});
                for (int index = 0; index < chunks.Length; index++)
                {
                    if(!string.IsNullOrEmpty(chunks[index]))
                    {
                        serverName = chunks[index];
                        break;
                    }
                }
            }
            return serverName;
        }
    }
}
