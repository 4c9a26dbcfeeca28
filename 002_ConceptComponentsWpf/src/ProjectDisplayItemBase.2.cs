using Concept.Model;
using Concept.Utils;
using System;
using System.ComponentModel;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// serves as a base class for the visualisation of the proejcts. Every datatemplate having this as its data context will be handled like a project
    /// </summary>
    public class ProjectDisplayItemBase : INotifyPropertyChanged
    {
        #region consts

        /// <summary>
        /// the prop name of the Iload prop
        /// </summary>
        public const string IsLoadedPropertyName = "IsLoaded";

        /// <summary>
        /// the prop name of the has error name
        /// </summary>
        public const string HasErrorPropertyName = "HasError";

        /// <summary>
        /// the prop name of the name name
        /// </summary>
        public const string NamePropertyName = "Name";

        /// <summary>
        /// the prop name of the has Full Path name
        /// </summary>
        public const string FullPathPropertyName = "FullPath";

        /// <summary>
        /// the propname of the errors messages
        /// </summary>
        public const string ErrorsMessagesPropertyName = "ErrorsMessages";

        #endregion

        #region fields

        ConceptComponent _component;
        bool _isLoaded;
        bool _hasError;
        string _name;
        string _fullPath;
        MessageCollection _errorsMessages;

        /// <summary>
        /// the last choice of the window close
        /// </summary>
        KeepingOpenChoices _keepOpenChoice;

        ConceptFactory _factory;

        #endregion

        #region properties

        /// <summary>
        /// if the project is loaded, the backing component is available
        /// </summary>
        public ConceptComponent Component
        {
            set
            {
                // Assigning a component copies this item's Name onto it, so the component is
                // renamed to match the file-derived name; set Name before Component if both
                // change.
                _component = value;
                // A null value clears the link and leaves no component to rename.
                if (_component != null) _component.Name = Name;
            }
            get { return _component; }
        }

        /// <summary>
        /// sets / defines wether the project was loaded successfully
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
            set
            {
                // Notifies only on a real change, so rebinding the same value raises no
                // PropertyChanged.
                if (_isLoaded != value)
                {
                    _isLoaded = value;
                    DoPropertyChanged(IsLoadedPropertyName);
                }
            }
        }

        /// <summary>
        /// setes/ defines wether the project could be loaded without error
        /// </summary>
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    DoPropertyChanged(HasErrorPropertyName);
                }
            }
        }

        /// <summary>
        /// the name of the project
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // String comparison here is by value and case-sensitive, so a name differing only
                // in case counts as a change.
                if (_name != value)
                {
                    _name = value;
                    DoPropertyChanged(NamePropertyName);
                }
            }
        }

        /// <summary>
        /// the full path of the project
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                if (_fullPath != value)
                {
                    _fullPath = value;
                    DoPropertyChanged(FullPathPropertyName);
                }
            }
        }

        /// <summary>
        /// possible errors massages when loading a project
        /// </summary>
        public MessageCollection ErrorsMessages
        {
            get { return _errorsMessages; }
            set
            {
                // Compared by reference: mutating the same MessageCollection in place raises no
                // notification here.
                if (_errorsMessages != value)
                {
                    _errorsMessages = value;
                    DoPropertyChanged(ErrorsMessagesPropertyName);
                }
            }
        }

        /// <summary>
        /// The keep-open choice copied from the project manager when the item is created; later
        /// changes on the manager are not pushed into existing items.
        /// </summary>
        public KeepingOpenChoices KeepOpenChoice
        {
            set
            {
                if (_keepOpenChoice != value)
                {
                    _keepOpenChoice = value;

                    DoPropertyChanged(KeepOpenChoicePropertyName);
                }
            }
            get { return _keepOpenChoice; }
        }
        public const string KeepOpenChoicePropertyName = "KeepOpenChoice";

        /// <summary>
        /// Unlike the other properties, the factory raises no PropertyChanged, so bindings to it
        /// are not updated when it is replaced.
        /// </summary>
        public ConceptFactory Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }
        #endregion

        #region events

        /// <summary>
        /// PropertyChanagedEventHandler for ModelView
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// raises the PropertyChanged event for the given property
        /// </summary>
        /// <param name="propertyName"></param>
        private void DoPropertyChanged(String propertyName)
        {
            // Handlers are read twice; if the last handler is removed between the check and the
            // call, the call would fail with a null reference.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
