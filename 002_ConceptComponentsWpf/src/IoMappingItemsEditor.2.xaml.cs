/*
 * Provides three lazily built commands for editing the IoMappingItems set as DataContext. Add
 * loads a chosen file into a temporary IoConfiguration. It copies into the owning configuration
 * each technology and mapping item whose name it lacks, then reports the counts. Clear empties the
 * collection, and Export writes the owning configuration to a chosen file. Add and Export act only
 * when the collection's Container is an IoConfiguration, and each command does nothing when the
 * DataContext is not IoMappingItems.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for IoMappingItemsEditor.xaml
    /// </summary>
    [ConceptViewAttribute(typeof(IoMappingItems))]
    public partial class IoMappingItemsEditor : UserControl
    {
        public IoMappingItemsEditor()
        {
            InitializeComponent();
        }

        #region Commands : CommandAdd, CommandClear, CommandExport
        private WpfCommand _commandAdd;
        public WpfCommand CommandAdd
        {
            get
            {
                // The command is created on first read and cached, so its Executed handler is
                // attached once and bindings always receive the same instance.
                if (_commandAdd == null)
                {
                    _commandAdd = new WpfCommand();
                    _commandAdd.Executed += (sender, e) =>
                    {
                        // DataContext is read when the command runs, not when it was built, so a
                        // changed DataContext is used.
                        IoMappingItems iomappings = DataContext as IoMappingItems;
                        if (iomappings != null)
                        {
                            IoConfiguration ioconfig = iomappings.Container as IoConfiguration;
                            if (ioconfig != null)
                            {
                                var openFileDialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
                                // ShowDialog returns a nullable bool; a cancelled or closed dialog
                                // gives false or null and nothing is imported.
                                if (openFileDialog.ShowDialog() == true)
                                {
                                    int numTechno = 0;
                                    int numMapping = 0;
                                    // The file is loaded into a separate instance so that only the
                                    // missing entries reach the edited configuration.
                                    IoConfiguration io = new IoConfiguration();
                                    io.LoadFromFile(openFileDialog.FileName, PluginClassManager.AllFactories, null);
                                    foreach (var tec in io.IoTechnologies)
                                    {
                                        // Entries are matched by name only, and an entry whose
                                        // name is already present is left as it is. Example: the
                                        // file holds technologies A and B, the configuration
                                        // already has A, so only B is cloned and numTechno ends at
                                        // 1.
                                        if (ioconfig.IoTechnologies.Find(tec.Name) == null)
                                        {
                                            IoTechnology newtec = tec.Clone() as IoTechnology;
                                            // The clone is given the source name explicitly, the
                                            // same name the duplicate check compared.
                                            newtec.Name = tec.Name;
                                            ioconfig.IoTechnologies.Add(newtec);
                                            numTechno++;
                                        }
                                    }
                                    foreach (var map in io.IoMappingItems)
                                    {
                                        if (ioconfig.IoMappingItems.Find(map.Name) == null)
                                        {
                                            IoMappingItem newmap = map.Clone() as IoMappingItem;
                                            newmap.Name = map.Name;
                                            ioconfig.IoMappingItems.Add(newmap);
                                            numMapping++;
                                        }
                                    }

                                    // The counts cover only added entries; skipped duplicates are
                                    // not reported.
                                    ConceptMessage.ShowInformation(string.Format("{0} technologies and {1} mapping added", numTechno, numMapping));

                                }
                            }
                        }
                    };
                }
                return _commandAdd;
            }
        }

        private WpfCommand _commandClear;
        public WpfCommand CommandClear
        {
            get
            {
                if (_commandClear == null)
                {
                    _commandClear = new WpfCommand();
                    _commandClear.Executed += (sender, e) =>
                    {
                        IoMappingItems iomappings = DataContext as IoMappingItems;
                        if (iomappings != null)
                        {
                            iomappings.Clear();
                        }
                    };
                }
                return _commandClear;
            }
        }

        private WpfCommand _commandExport;
        public WpfCommand CommandExport
        {
            get
            {
                if (_commandExport == null)
                {
                    _commandExport = new WpfCommand();
                    _commandExport.Executed += (sender, e) =>
                    {
                        IoMappingItems iomappings = DataContext as IoMappingItems;
                        if (iomappings != null)
                        {
                            IoConfiguration ioconfig = iomappings.Container as IoConfiguration;
                            if (ioconfig != null)
                            {
                                var saveFileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                                if (saveFileDialog.ShowDialog() == true)
                                {
                                    // The whole owning configuration is saved, technologies
                                    // included, not only the mapping items.
                                    ioconfig.SaveToFile(saveFileDialog.FileName);
                                }
                            }
                        }
                    };
                }
                return _commandExport;
            }
        }
        #endregion
    }
}
