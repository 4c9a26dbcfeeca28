/*
 * View model for one feature row: it shows the feature's name and description and toggles whether
 * the feature's path is among the paths of a ConceptMultipleLink<Feature>. Each toggle reads the
 * link's current LinkPaths, changes one entry and assigns the whole sequence back. IsAllowed
 * starts from the link state in the constructor and is read back from the link after every toggle,
 * so it follows what the link holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Concept.Utils.Wpf;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components.Wpf
{
    public class FeatureViewModel : INotifyPropertyChanged
    {
        public FeatureViewModel(Feature feature, ConceptMultipleLink<Feature> featuresLinks)
        {
            Feature = feature;
            FeaturesLinks = featuresLinks;
            IsAllowed = FeaturesLinks.IsLinkedTo(Feature);
        }

        private Feature Feature { get; set; }
        private ConceptMultipleLink<Feature> FeaturesLinks { get; set; }

        public string Name
        {
            get { return Feature.Name; }
        }

        public IntlText Description
        {
            get { return Feature.Description; }
        }

        private const string IsAllowedPropertyName = "IsAllowed";
        private bool _isAllowed;
        public bool IsAllowed 
        {
            get { return _isAllowed; }
            set { if(_isAllowed != value) { _isAllowed = value; DoPropertyChanged(IsAllowedPropertyName); } }
        }

        private WpfCommand _commandAllow;
        public WpfCommand CommandAllow
        {
            get
            {
                if (_commandAllow == null)
                {
                    _commandAllow = new WpfCommand();
                    _commandAllow.Executed += (sender, o) =>
                        {
                            // Generates new paths:
                            var linkPaths = new List<string>(FeaturesLinks.LinkPaths);
                            // A linked feature has its path removed and an unlinked one has it
                            // added; with paths [A, B] and this feature's path C the result is [A,
                            // B, C], and toggling again gives [A, B].
                            if(FeaturesLinks.IsLinkedTo(Feature))
                            {
                                linkPaths.Remove(FeaturesLinks.LinkedItemPath(Feature));
                            }
                            else
                            {
                                linkPaths.Add(FeaturesLinks.LinkedItemPath(Feature));
                            }

                            // Distinct drops duplicate paths, and assigning a new sequence instead
                            // of editing the old one sends the change through the LinkPaths
                            // setter.
                            FeaturesLinks.LinkPaths = linkPaths.Distinct();
                            // IsAllowed is read back from the link rather than flipped, so it
                            // matches whatever the setter stored.
                            IsAllowed = FeaturesLinks.IsLinkedTo(Feature);
                        };
                    
                }
                return _commandAllow;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void DoPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
