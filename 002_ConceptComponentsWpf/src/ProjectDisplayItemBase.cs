/*
 * Holds the display state of one project entry: its name, file path, loaded and error flags, error
 * messages and keep-open choice. The notifying properties raise PropertyChanged only when the new
 * value differs from the stored one, so bound views refresh only on real changes. Component and
 * Factory are plain references that raise no notification. Assigning Component copies this item's
 * Name onto the component, so Name should be set before Component.
 */
using System.ComponentModel;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    public class ProjectDisplayItemBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Component can stay null; callers attach one only for an entry that matches a loaded
        /// project.
        /// </summary>
        ConceptComponent _component;
        public ConceptComponent Component
        {
            get
            {
                return this._component;
            }
            set
            {
                // The setter raises no PropertyChanged. When the value is non-null it overwrites
                // the component's Name with this item's Name. Renaming the item later does not
                // reach the component.
                this._component = value;
                if (this._component != null)
                {
                    this._component.Name = this.Name;
                }
            }
        }
        #region IsLoadedProperty declaration
        /// <summary>
        /// Listeners compare PropertyChangedEventArgs.PropertyName with these constants, so each
        /// constant must match its property name exactly.
        /// </summary>
        public const string IsLoadedPropertyName = "IsLoaded";
        bool _isLoaded;
        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
            set
            {
                // Assigning the same value again is a no-op and raises no event.
                if (_isLoaded != value)
                {
                    _isLoaded = value;
                    DoPropertyChanged(IsLoadedPropertyName);
                }
            }
        }
        #endregion
        #region HasErrorProperty declaration
        public const string HasErrorPropertyName = "HasError";
        bool _hasError;
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    DoPropertyChanged(HasErrorPropertyName);
                }
            }
        }
        #endregion
        #region NameProperty declaration
        public const string NamePropertyName = "Name";
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Strings compare by value here, so assigning an equal string held in another
                // instance raises no event.
                if (_name != value)
                {
                    _name = value;
                    DoPropertyChanged(NamePropertyName);
                }
            }
        }
        #endregion
        #region FullPathProperty declaration
        public const string FullPathPropertyName = "FullPath";
        string _fullPath;
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    DoPropertyChanged(FullPathPropertyName);
                }
            }
        }
        #endregion
        #region ErrorsMessages declaration
        public const string ErrorsMessagesPropertyName = "ErrorsMessages";
        MessageCollection _errorsMessages;
        public MessageCollection ErrorsMessages
        {
            get
            {
                return _errorsMessages;
            }
            set
            {
                // The event fires only when the collection itself is replaced; adding or removing
                // messages inside it raises nothing from this class.
                if (_errorsMessages != value)
                {
                    _errorsMessages = value;
                    DoPropertyChanged(ErrorsMessagesPropertyName);
                }
            }
        }
        #endregion
        #region KeepOpenChoice declaration
        public const string KeepOpenChoicePropertyName = "KeepOpenChoice";
        KeepingOpenChoices _keepOpenChoice;
        public KeepingOpenChoices KeepOpenChoice
        {
            get
            {
                return _keepOpenChoice;
            }
            set
            {
                if (_keepOpenChoice != value)
                {
                    _keepOpenChoice = value;
                    DoPropertyChanged(KeepOpenChoicePropertyName);
                }
            }
        }
        #endregion
        /// <summary>
        /// Factory is stored as given and raises no change notification.
        /// </summary>
        ConceptFactory _factory;
        public ConceptFactory Factory
        {
            get
            {
                return this._factory;
            }
            set
            {
                this._factory = value;
            }
        }
        public ProjectDisplayItemBase()
        {

        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is subscribed. Without subscribers,
        /// changes are silently dropped.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
