using System;
using System.Collections.Generic;

using Concept.Utils;

namespace Concept.Model
{ 
	/// <summary>Defines an abstract concept single link.</summary>
	public abstract class ConceptSingleLink : ConceptLink
	{
		#region Public consts

		/// <summary>Defines the name of the property linkPath.</summary>
		protected const string LinkPathPropertyName = "LinkPath";

		/// <summary>Defines the name of the property reference.</summary>
		protected const string ReferencePropertyName = "Reference";
		
		#endregion

		#region Private fields

		/// <summary>Private field that represents the link path.</summary>
		private string _linkPath;

		/// <summary>Private field that represents the reference element.</summary>
		private ConceptElement? _reference;

		#endregion
		
		#region Public methods & propreties
		
		/// <summary>Init a new instance of <see cref="ConceptSingleLink"/>.</summary>
		public ConceptSingleLink()
		{
			_linkPath = string.Empty;
			// Single links are mandatory by default, so an empty one reports a warning rather than
			// information.
			Mandatory = true;
		}

		public override bool IsLinkedTo(ConceptElement reference) 
		{
			return reference == Reference;
	    }

		/// <summary>Clear the link.</summary>
		public override void Clear()
		{
			LinkPath = "";
		}

		public override void WriteTo(IDataStoreNode node)
		{
			base.WriteTo(node);
            node.WriteString(LinkPathPropertyName, LinkPath);
        }

		public override void WriteTo(IDataStoreNode node, IEnumerable<string> subjects)
		{
			if (ConceptModelUtils.HasOneOfSubjects(this, subjects))
				WriteTo(node);
		}

		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			base.ReadFrom(node, factories, messageCollector);
            LinkPath = node.ReadString(LinkPathPropertyName, string.Empty, messageCollector);
        }

		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector, IEnumerable<string> subjects)
		{
			if (ConceptModelUtils.HasOneOfSubjects(this, subjects)) 
				ReadFrom(node, factories, messageCollector);
		}

		/// <summary>
		/// Only drops the cached target; the path is kept, so the next read of Reference resolves
		/// it again.
		/// </summary>
		public override void ReleaseReferences(bool notifyLinkChanged = true)
		{
			if (notifyLinkChanged)
				OnBeforeChange();
			lock (this)
			{
				if (_reference != null)
				{
					UnRegisterReferenceIdentityChange(_reference);
					_reference = null;
					DoPropertyChanged(DisplayValuePropertyName);
				}
			}
			if (notifyLinkChanged)
				OnChange();
		}

		public override string GetHashCode(bool recursive, IEnumerable<string>? subjects = null)
		{
			string result = base.GetHashCode(recursive, subjects);
            if (LinkPath != null)
				result += string.Format("<{0} {1}/>", LinkPathPropertyName, LinkPath);
			return result;
		}

		/// <summary>Gets the display name of the link.</summary>
		public override string DisplayValue
		{
			get 
			{ 
				// Falls back to the raw path wrapped in "?" when it no longer resolves, e.g.
				// "?.\Item?".
				if (Reference != null)
					return Reference.DisplayName.ToString();
				if (LinkPath == string.Empty)
					return string.Empty;
				return "?" + LinkPath + "?";
			}
		}
        
		public override ConceptLinkDiagnostic LinkDiagnostic
		{
			get
			{
				// The order matters: a defined but unresolved path is an error, whatever Mandatory
				// says.
				if (ValidReference)
					return ConceptLinkDiagnostic.Ok;
				if (Defined)
					return ConceptLinkDiagnostic.Error;
				if (Mandatory)
					return ConceptLinkDiagnostic.Warning;
				return ConceptLinkDiagnostic.Information;
			}
		}
        
		public override string DiagnosticText
		{
			get 
			{
				if (ValidReference)
					return "";
				if (Defined)
					return Intl.Format("Concept.Model.ConceptLink.BrokenLink", "Broken link : defined to the non existent object '{0}'", LinkPath);
				if (Mandatory)
					return Intl.Text("Concept.Model.ConceptLink.UndefinedLink", "Undefined link : this link is mandatory");
				return Intl.Text("Concept.Model.ConceptLink.OptionalLink", "Optional link : this link can be defined if used");
			}
		}

		/// <summary>Gets or sets the link path.</summary>
		public string LinkPath
		{
			get { return _linkPath; }
			set
			{
				if (_linkPath != value)
				{
					OnBeforeChange();
					lock (this)
					{
						_linkPath = value;
						// Changing the path drops the cached target; notifications are suppressed
						// here because this setter raises them itself.
						ReleaseReferences(false);
					}
					OnChange();
				}
			}
		}

		/// <summary>Tests if the link is defined to a targetable element.</summary>
		public bool Defined => _linkPath != string.Empty;

		/// <summary>Gets or sets the target of the link.</summary>
		/// <value>A <see cref="ConceptElement"/> that is the target of the link.</value>
		public ConceptElement? Reference
		{
			// Resolves lazily and caches the result; a null result is not cached, so every read
			// retries while the path is broken.
			get 
			{ 
				lock (this)
					if (_reference == null )
					{
						_reference = ResolveLink(LinkPath);
						if (_reference != null)
							RegisterReferenceIdentityChange(_reference);
					}
				return _reference; 
			}
			set
			{
				if (value != _reference)
				{
					OnBeforeChange();
					lock (this)
					{
						RegisterReferenceIdentityChange(value, _reference);
						_reference = value;
						// Setting a target rewrites the stored path from it; a null target gives
						// an empty path.
						_linkPath = LinkedItemPath(_reference);
					}
					OnChange();
				}
			}
		}

		/// <summary>Return the reference element if validated.</summary>
		/// <value>return the reference element that is the target of the link if the link is correctly done.</value>
		/// <exception cref="ConceptException">if the link is not valid.</exception>
		public ConceptElement CheckedReference
		{
			get
			{
				if (ValidReference)
					return Reference;
				throw new ConceptException($"The linked object \"{Name}\" is not defined.");
			}
		}

		/// <summary>Gets a stating indecating that te object is linked to the specified element.</summary>
		/// <value><b>True</b> if there is a valid reference or <b>False</b>.</value>
		public bool ValidReference => Reference != null && CanAccept(Reference);
		
		/// <summary>Gets or sets a indecating that the link is mandatory.</summary>
		[ConceptDefaultValue(true)]
		public bool Mandatory { get; set; }
		
		#endregion

		#region Protected methods & properties

		protected override void OnChange()
		{
			base.OnChange();
			DoPropertyChanged(LinkPathPropertyName);
            DoPropertyChanged(DisplayValuePropertyName);
            DoPropertyChanged(LinkDiagnosticPropertyName);
            DoPropertyChanged(ReferencePropertyName);
		}

		/// <summary>
		/// With rename following enabled the stored path is rebuilt from the renamed target;
		/// otherwise the target is dropped and resolved again from the old path.
		/// </summary>
		protected override void ReferenceIdentityChange(ConceptElement reference)
		{
			if (LinkedToElement || ElementLinked)
				_linkPath = LinkedItemPath(_reference);
			else
				ReleaseReferences();
		}
		
		#endregion
	}

	/// <summary>Defines a typed <see cref="ConceptSingleLink"/>.</summary>
    /// <typeparam name="T">Identifies the item of the link.</typeparam>
    public class ConceptSingleLink<T> : ConceptSingleLink where T : class
	{
		/// <summary>Gets or sets the link target.</summary>
		public new T? Reference
		{
			get => base.Reference as T;
			set => base.Reference = value as ConceptElement;
		}
		
		/// <summary>Gets the link target.</summary>
		public new T? CheckedReference => base.CheckedReference as T;

		public override Type ItemType => typeof(T);
	}
}
