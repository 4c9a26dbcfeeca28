using System.ComponentModel;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Wraps one element that a multiple link may reference (a right of a user or a group, a user
    /// of a group): IsLinked tells whether the link references it, and the command adds or removes
    /// it.
    /// </summary>
    public class LinkedElementViewModel : INotifyPropertyChanged
    {
        public const string IsLinkedPropertyName = "IsLinked";
        private WpfCommand _commandLink;

        public LinkedElementViewModel(ConceptElement element, ConceptMultipleLink link)
        {
            Element = element;
            Link = link;
        }

        private ConceptElement Element { get; set; }
        private ConceptMultipleLink Link { get; set; }

        public string Name
        {
            get { return Element.Name; }
        }

        /// <summary>
        /// Read from the link each time, so it always shows what the link holds.
        /// </summary>
        public bool IsLinked
        {
            get { return Link.IsLinkedTo(Element); }
        }

        public WpfCommand CommandLink
        {
            get
            {
                if (_commandLink == null)
                {
                    _commandLink = new WpfCommand();
                    _commandLink.Executed += (sender, e) =>
                    {
                        if (Link.IsLinkedTo(Element))
                            Link.RemoveReference(Element);
                        else
                            Link.AddReference(Element);
                        DoPropertyChanged(IsLinkedPropertyName);
                    };
                }
                return _commandLink;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
