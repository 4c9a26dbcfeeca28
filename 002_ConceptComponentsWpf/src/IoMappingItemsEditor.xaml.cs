/*
 * Supplies the IoMappingItems editor with three commands that act on the DataContext. Add and
 * Export act only when the DataContext's Container is an IoConfiguration. Add merges another
 * configuration file into that container: it loads the file into a temporary IoConfiguration,
 * copies across technologies and mapping items whose names are not yet present, and reports the
 * counts. Clear empties the IoMappingItems element itself. Export writes the whole container
 * configuration to a chosen file, which is the same kind of file Add reads.
 */
using Concept.Model;
using Concept.Utils;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Concept.Components.Wpf;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for IoMappingItemsEditor.xaml
    /// </summary>
    [ConceptView(typeof(IoMappingItems))]
    public partial class IoMappingItemsEditor : UserControl
    {
        #region commands

        /// <summary>
        /// Created on first access and cached in _commandAdd, so its handler is attached only once.
        /// </summary>
        public WpfCommand CommandAdd
        {
            get
            {
                if (_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) =>
                    {
                        if (DataContext is IoMappingItems)
                        {
                            if (((ConceptElement)DataContext).Container is IoConfiguration)
                            {
                                // Goes through the container because the technologies and mapping
                                // items both live on IoConfiguration, not on IoMappingItems.
                                IoConfiguration ioConfiguration = (ConceptElement)(((ConceptElement)DataContext).Container) as IoConfiguration;
                                if (ioConfiguration != null)
                                {
                                    OpenFileDialog ofd = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
                                    // ShowDialog returns a nullable bool; cancelling or closing
                                    // the dialog gives false or null, and nothing is loaded.
                                    if (ofd.ShowDialog() == true)
                                    {
                                        int addedTechCount = 0;
                                        int addedIoMappingCount = 0;
                                        // Loading into a separate configuration leaves the live
                                        // one untouched until the name checks below decide what to
                                        // copy. No message collector is passed.
                                        IoConfiguration temp = new IoConfiguration();
                                        temp.LoadFromFile(ofd.FileName, PluginClassManager.AllFactories, null);
                                        foreach (IoTechnology io in temp.IoTechnologies)
                                        {
                                            // Matching is by name only, so an existing technology
                                            // keeps its current settings and the file's version
                                            // with the same name is skipped.
                                            IoTechnology aioTech =
                                                ioConfiguration.IoTechnologies.Find(((ConceptElement)io).Name) as
                                                    IoTechnology;
                                            if (aioTech == null)
                                            {
                                                // Adds a clone, so the live configuration does not
                                                // share objects with the temporary one; the name is
                                                // copied explicitly afterwards.
                                                IoTechnology ionew = ((ConceptElement)io).Clone() as IoTechnology;
                                                ((ConceptElement)ionew).Name = io.Name;
                                                ioConfiguration.IoTechnologies.Add(ionew);
                                                addedTechCount++;
                                            }
                                        }
                                        foreach (IoMappingItem io in temp.IoMappingItems)
                                        {
                                            // Same rule as for technologies. For example, if the
                                            // configuration holds mappings A and B and the file
                                            // holds B and C, only C is added and
                                            // addedIoMappingCount ends at 1.
                                            IoMappingItem aio =
                                                ioConfiguration.IoMappingItems.Find(((ConceptElement)io).Name) as
                                                    IoMappingItem;
                                            if (aio == null)
                                            {
                                                IoMappingItem ionew = ((ConceptElement)io).Clone() as IoMappingItem;
                                                ((ConceptElement)ionew).Name = io.Name;
                                                ioConfiguration.IoMappingItems.Add(ionew);
                                                addedIoMappingCount++;
                                            }
                                        }
                                        // With one new technology and the example above, this
                                        // shows "1 technologies and 1 mapping added".
                                        ConceptMessage.ShowInformation(string.Format("{0} technologies and {1} mapping added", addedTechCount, addedIoMappingCount));
                                    }
                                }
                            }
                        }
                    };
                }
                return _commandAdd;
            }
        }
        /// <summary>
        /// Like CommandAdd, it is built once on first access.
        /// </summary>
        public WpfCommand CommandClear
        {
            get
            {
                if (_commandClear == null)
                {
                    _commandClear = new WpfCommand();
                    _commandClear.Executed += (sender, e) =>
                    {
                        // Needs only the IoMappingItems DataContext, not a surrounding
                        // IoConfiguration.
                        if (DataContext is IoMappingItems)
                        {
                            ((ConceptElement)DataContext).Clear();
                        }
                    };
                }
                return _commandClear;
            }
        }
        public WpfCommand CommandExport
        {
            get
            {
                if (_commandExport == null)
                {
                    _commandExport = new WpfCommand();
                    _commandExport.Executed += (sender, e) =>
                    {
                        if (DataContext is IoMappingItems)
                        {
                            if (((ConceptElement)DataContext).Container is IoConfiguration)
                            {
                                // Exports the whole container, technologies included, not just the
                                // mapping items shown in this editor.
                                IoConfiguration ioConfiguration = (ConceptElement)(((ConceptElement)DataContext).Container) as IoConfiguration;
                                if (ioConfiguration != null)
                                {
                                    SaveFileDialog ofd = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                                    // A cancelled dialog writes nothing.
                                    if (ofd.ShowDialog() == true)
                                    {
                                        ((ConceptElement)ioConfiguration).SaveToFile(ofd.FileName);
                                    }
                                }
                            }
                        }
                    };
                }
                return _commandExport;
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// These stay null until the matching property getter is first read.
        /// </summary>
        private WpfCommand _commandAdd;
        private WpfCommand _commandClear;
        private WpfCommand _commandExport;
        #endregion

        public IoMappingItemsEditor()
        {
            InitializeComponent();
        }
    }
}
