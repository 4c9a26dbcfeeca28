using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using Concept.Utils;

namespace Concept.Model
{
	/// <summary>Defines an abstract concept Multiple link.</summary>
	public abstract class ConceptMultipleLink : ConceptLink
	{
		#region Consts

		/// <summary>Defines the identifier of the Paths property.</summary>
		const string EntryPaths = "Paths";

		/// <summary>Defines the name of the LinkPaths property.</summary>
		protected const string LinkPathsPropertyName = "LinkPaths";

		/// <summary>Defines the name of the References property.</summary>
		protected const string ReferencesPropertyName = "References";

		/// <summary>Defines the default max count constant.</summary>
		public const int DefaultMaxCount = -1;
		
		#endregion

		#region Private fields

		/// <summary>
		/// Set while the References setter re-adds items, so the property-changed notifications of
		/// each AddReference are suppressed until the setter finishes.
		/// </summary>
		bool _isChanging; 
		private ConceptLinkDiagnostic _diagnostic;
		private string _diagnosticText;

		
		#endregion

		#region Protected fields

		/// <summary>Protected field that represents the link path list</summary>
		protected List<string> PathList;

		#endregion

		readonly ObservableCollection<ConceptElement> _references;

		/// <summary>Index in PathList of the path that each item of _references was resolved from.</summary>
		readonly List<int> _referencePathIndexes = new List<int>();
		
		#region Public methods & properties
		
		/// <summary>Init a new instance of <see cref="ConceptMultipleLink"/>.</summary>
		public ConceptMultipleLink()
		{
			PathList = new List<string>();
			_references = new ObservableCollection<ConceptElement>();
			// -1 means no upper limit.
			MaxCount = DefaultMaxCount;
		}

        public override bool IsLinkedTo(ConceptElement? reference) 
		{
            return reference != null && References.Any(item => item == reference);
		}
        
		/// <summary>Clear all the link.</summary>
		public override void Clear()
		{
			LinkPaths = new string[0];
		}

		public override void WriteTo(IDataStoreNode node)
		{
			base.WriteTo(node);
			node.WriteStrings(EntryPaths, PathList);
		}

		public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
		{
			if (ConceptModelUtils.HasOneOfSubjects(this, subjects))
				WriteTo(node);
		}
		
		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			OnBeforeChange();
			base.ReadFrom(node, factories, messageCollector);
			lock (this)
			{
				PathList.Clear();
				PathList.AddRange(node.ReadStrings(EntryPaths, messageCollector));
				ReleaseReferences();
			}
			OnChange();
		}

		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
		{
			if (ConceptModelUtils.HasOneOfSubjects(this, subjects)) 
				ReadFrom(node, factories, messageCollector);
		}

		/// <summary>
		/// Clears only the resolved elements and their rename subscriptions; PathList is kept, and
		/// no change events are raised.
		/// </summary>
		public override void ReleaseReferences(bool notifyLinkChanged = true)
		{
			lock (this)
			{
				foreach (ConceptElement element in _references)
					UnRegisterReferenceIdentityChange(element);
				_references.Clear();
				_referencePathIndexes.Clear();
			}
		}

		public override string GetHashCode(bool recursive, IEnumerable<string>? subjects = null)
		{
            string result = base.GetHashCode(recursive, subjects);
			if (LinkPaths != null)
				result += string.Format("<{0} {1}/>", EntryLinkPath, string.Join(",", LinkPaths));
			return result;
		}

		/// <summary>Gets the display name of the link.</summary>
		public override string DisplayValue
		{
			get 
			{
				StringBuilder result = new StringBuilder();
				// Resolves every path on each read, without using the cached references.
				foreach (string path in LinkPaths)
				{
					ConceptElement? element = ResolveLink(path);
					if (result.Length > 0)
						result.Append(", "); 
					if (element != null)
						result.Append(element.DisplayName);
					else
						result.Append("?" + path + "?");
				}                    
				return result.ToString();
			}
		}

		public override ConceptLinkDiagnostic LinkDiagnostic
		{
			get
			{
				UpdateReferences();
				return _diagnostic;
			}
		}

		public override string DiagnosticText
		{
			get
			{
				UpdateReferences();
				return _diagnosticText;
			}
		}

		/// <summary>Gets or sets the list of link paths.</summary>
		/// <value>A <see cref="IEnumerable{T}"/> that is the list of the Link paths.</value>
		/// <remarks>Each item is the path from the container containing the link to the targeted element.</remarks>
		public IEnumerable<string> LinkPaths
		{
			get { return PathList; }
			set
			{
				OnBeforeChange();
				lock (this)
				{
					ReleaseReferences();
					PathList.Clear();
					EnumerableUtils.AppendToCollection(PathList, value);
				}
				OnChange();
			}
		}

        public IEnumerable<ConceptElement> References
        {
            get
            {
                UpdateReferences();
                return _references;
            }
            set
            {
                lock (this)
				{
					OnBeforeChange();
					// Each AddReference raises its own before and after events; _isChanging only
					// silences the property-changed part of OnChange.
					_isChanging = true;
					try
					{
						ReleaseReferences();
						PathList.Clear();
						if (value != null)
							foreach(ConceptElement reference in value)
								AddReference(reference);
					}
					finally
					{
						_isChanging = false;
                    }
                    OnChange();
                }
            }
        }

		public void AddReference(ConceptElement reference)
		{
            if(CanAccept(reference))
            {
				if (reference != null)
				{
					OnBeforeChange();
					// The path and the element are appended together, and the element keeps the
					// index of its path.
					PathList.Add(LinkedItemPath(reference));
					_references.Add(reference);
					_referencePathIndexes.Add(PathList.Count - 1);
					RegisterReferenceIdentityChange(reference);
					OnChange();
				}
			}
			else
				throw new NotSupportedException(string.Format("The element \"{0}\" is not compatible with the link \"{1}\".", reference.Name, Name));
		}

		public void RemoveReference(ConceptElement element)
		{
			// The type check runs before the null check, so a null argument fails inside CanAccept
			// instead of being ignored.
			if (CanAccept(element))
			{
				if (element != null)
				{
					string path = LinkedItemPath(element);
					if (PathList.Contains(path))
					{
						OnBeforeChange();
						PathList.Remove(path);
						// All resolved elements are dropped after removing the path, since the
						// indexes of PathList and _references no longer match.
						ReleaseReferences();
						OnChange();
					}
					else
						throw new NotSupportedException(string.Format("Element \"{0}\" not found in ConceptMultipleLink \"{1}\".", element.Name, Name));
				}
			}
			else
				throw new NotSupportedException(string.Format("The element \"{0}\" is not compatible with the link \"{1}\".", element.Name, Name));
		}

        /// <summary>Return the reference elements if validated.</summary>
		/// <value>return the IEnumerable{ConceptElement} containg the validated reference elements that is the target of the link if the link is correctly done.</value>
		/// <exception cref="ConceptException">if the link is not valid.</exception>
		public IEnumerable<ConceptElement> CheckedReferences
        {
            get
            {
                // Information counts as valid, so an empty optional link passes; the thrown
                // message is the diagnostic text.
                if (AllReferencesValid)
                    return References;
                else
                    throw new ConceptException(string.Format(_diagnosticText));
            }
        }
        
		/// <summary>Gets a stating indecating that te object is linked to the specified element.</summary>
		///<returns>True if there is the a valid reference or False.</returns>
		public bool AllReferencesValid
		{
			get 
			{
				UpdateReferences();
				lock (this)
					return _diagnostic == ConceptLinkDiagnostic.Ok || _diagnostic == ConceptLinkDiagnostic.Information;
			}
		}
        
		/// <summary>Gets or sets the minimum number of linked elements.</summary>
		public int MinCount { get; set; }

		/// <summary>Gets or sets the maximum number of linked elements.</summary>
		public int MaxCount { get; set; }

		/// <summary>Gets a stating indecating that te object is linked to the specified element.</summary>
		/// <value><b>True</b> if there is a valid reference or <b>False</b>.</value>
		public bool HasValidReference
		{
			get
			{
				UpdateReferences();
				lock (this)
					return _references.Any(reference => reference != null);
			}
		}
		#endregion

		#region Protected methods & properties

		protected virtual bool IsReferenceValid(ConceptElement reference)
        {
            return reference != null && ConceptUtilsUtils.IsA(reference.GetType(), ItemType);
		}

		protected override void OnChange()
		{
			base.OnChange();
			if (!_isChanging)
			{
				DoPropertyChanged(LinkPathsPropertyName);
				DoPropertyChanged(DisplayValuePropertyName);
				DoPropertyChanged(LinkDiagnosticPropertyName);
				DoPropertyChanged(ReferencesPropertyName);
			}
		}

		protected override void ReferenceIdentityChange(ConceptElement reference)
		{
			if (LinkedToElement || ElementLinked)
			{
				if (_references.Contains(reference))
					PathList[_referencePathIndexes[_references.IndexOf(reference)]] = LinkedItemPath(reference);
				else
					ConceptUtilsUtils.WriteDiagnostic("ConceptMultipleLink warning : Impossible to follow element linked identity change on link : " + Name);
			}
			else
				ReleaseReferences();
		}

        void UpdateReferences()
        {
            lock (this)
            {
                // Rebuilt on every read, so the diagnostic and the count limits also follow
                // AddReference and an empty path list.
                {
                    _diagnostic = ConceptLinkDiagnostic.Ok;
                    _diagnosticText = string.Empty;
                    for (int index = 0; index < PathList.Count; index++)
                    {
                        string path = PathList[index];
                        ConceptElement? reference = ResolveLink(path);
                        if (IsReferenceValid(reference))
                        {
                            // Duplicate paths to one element are added once.
                            if (!_references.Contains(reference))
                            {
                                RegisterReferenceIdentityChange(reference);
                                _references.Add(reference);
                                _referencePathIndexes.Add(index);
                            }
                        }
                        else
                        {
                            _diagnostic = ConceptLinkDiagnostic.Error;
                            if (_diagnosticText != string.Empty)
                                _diagnosticText += "\r\n";
                            _diagnosticText += Intl.Format("Concept.Model.BaseLinkableObjectLink.BrokenLink", "Broken link : defined to the non invalid object '{0}'", path);
                        }
                    }
                    if (_diagnostic == ConceptLinkDiagnostic.Ok)
                    {
                        // Count limits are checked only when every path resolves; a MaxCount
                        // breach overwrites a MinCount warning.
                        if ((MinCount > 0) && (PathList.Count < MinCount))
                        {
                            _diagnostic = ConceptLinkDiagnostic.Warning;
                            _diagnosticText = Intl.Format("Concept.Model.BaseLinkableObjectLink.UncompleteLink", "Uncomplete link : this link requires at least {0} objects", MinCount);
                        }
                        if ((MaxCount > -1) && (PathList.Count > MaxCount))
                        {
                            _diagnostic = ConceptLinkDiagnostic.Warning;
                            _diagnosticText = Intl.Format("Concept.Model.BaseLinkableObjectLink.BadLink", "Bad link : this link cannot have more than {0} objects", MaxCount);
                        }
                    }
                    // An empty link with MinCount 0 is reported as optional, not Ok.
                    if (_diagnostic == ConceptLinkDiagnostic.Ok && MinCount == 0 && PathList.Count == 0)
                    {
                        _diagnostic = ConceptLinkDiagnostic.Information;
                        _diagnosticText = Intl.Text("Concept.Model.BaseLinkableObjectLink.OptionalLink", "Optional link : this link can be defined if used");
                    }
                }
            }
        }
		#endregion
    }
}
