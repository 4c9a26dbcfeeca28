/*
 * Wraps one Feature for a list of allowed features, exposing its name, its description and whether
 * it is linked in a ConceptMultipleLink<Feature>. IsAllowed is read from the link set at
 * construction and after each toggle, so it mirrors the link set rather than being a separate
 * flag. CommandAllow toggles membership by rebuilding the full path list and assigning it back to
 * LinkPaths in one step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;
using System.ComponentModel;

namespace Concept.Components.Wpf
{
    public class FeatureViewModel : INotifyPropertyChanged
    {
        private const string IsAllowedPropertyName = "IsAllowed";
                
        bool _isAllowed;
        
        /// <summary>
        /// featuresLinks is dereferenced immediately, so it must not be null.
        /// </summary>
        public FeatureViewModel(Feature feature, ConceptMultipleLink<Feature> featuresLinks)
        {
            Feature = feature;
            FeaturesLinks = featuresLinks;

            // Set through the property; since the field starts false, a notification is raised
            // only when the feature is already linked.
            IsAllowed = FeaturesLinks.IsLinkedTo(Feature);
        }

        #region Properties

        Feature Feature { get; set; }
        ConceptMultipleLink<Feature> FeaturesLinks { get; set; }

        public string Name { get { return Feature.Name; } }
        public IntlText Description { get { return Feature.Description; } }

        public bool IsAllowed
        {
            get
            {
                return _isAllowed;
            }

            set
            {
                if (_isAllowed == value)
                {
                    return;
                }

                _isAllowed = value;
                DoPropertyChanged(IsAllowedPropertyName);
            }
        }

        private WpfCommand _commandAllow;
        public WpfCommand CommandAllow
        {
            get
            {
                if (_commandAllow == null)
                {
                    _commandAllow = new WpfCommand();
                    _commandAllow.Executed += (sender, e) =>
                    {
                        // Works on a copy of the current paths, so LinkPaths is replaced once with
                        // the finished list.
                        List<string> linksPaths = new List<string>(FeaturesLinks.LinkPaths);

                        // Toggle: a linked feature's path is removed (List.Remove drops only its
                        // first occurrence), and an unlinked feature's path is appended.
                        if (FeaturesLinks.IsLinkedTo(Feature))
                            linksPaths.Remove(FeaturesLinks.LinkedItemPath(Feature));
                        else
                            linksPaths.Add(FeaturesLinks.LinkedItemPath(Feature));

                        // Distinct collapses repeated paths before the list is assigned.
                        FeaturesLinks.LinkPaths = linksPaths.Distinct();

                        // Re-reads the state from the link set instead of flipping the flag, so
                        // IsAllowed matches what LinkPaths now holds.
                        IsAllowed = FeaturesLinks.IsLinkedTo(Feature);
                    };
                }

                return _commandAllow;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
                
        private void DoPropertyChanged(string propertyName)
        {            
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
