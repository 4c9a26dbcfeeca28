/*
 * Code-behind for a rights view whose only behaviour is a save command. The command is created on
 * the first read of CommandSave and then reused. Running it calls Save on the shared
 * RightRepository.Instance singleton.
 */
using Concept.Utils.Wpf;


namespace Concept.Components.Wpf {
    /// <summary>
    /// Interaktionslogik für ConceptRightsViewUserControl.xaml
    /// </summary>
    public partial class ConceptRightsViewUserControl : System.Windows.Controls.UserControl {

        #region CommandSave

        private WpfCommand _commandSave;

        public WpfCommand CommandSave
        {
            get
            {
                // The command and its Executed handler are built once, so the handler is attached
                // only a single time however often the binding reads the property.
                if (_commandSave == null)
                {
                    _commandSave = new WpfCommand();
                    _commandSave.Executed += (sender, e) =>
                    {
                        RightRepository.Instance.Save();
                    };
                }
                return _commandSave;
            }
        }

        #endregion

        /// <summary>
        ///   Call <see cref="InitializeComponent" /> during construction.
        /// </summary>
        public ConceptRightsViewUserControl()
        {
            this.InitializeComponent();
        }

    }
}
