/*
 * Exposes a lazily created save command for the rights view; running it calls Save on the shared
 * RightRepository instance.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    public partial class ConceptRightsViewUserControl
    {
        #region MVVM

        private WpfCommand _commandSave;

        public ConceptRightsViewUserControl()
        {
            InitializeComponent();
        }
        public WpfCommand CommandSave
        {
            get
            {
                // The command is built on first read and then reused, so every binding gets the
                // same command with a single Executed handler.
                if (_commandSave == null)
                {
                    _commandSave = new WpfCommand();
                    _commandSave.Executed += (sender, e) => RightRepository.Instance.Save();
                }
                return _commandSave;
            }
        }

        #endregion /MVVM
    }
}
