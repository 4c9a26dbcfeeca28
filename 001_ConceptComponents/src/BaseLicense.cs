using System.Collections.Generic;
using System.ComponentModel;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// Base class for license.
	/// </summary>
	[ConceptVisible(true)]
	[IntlConceptCategory("Concept.Components.Category", "Concept")]
	[IntlConceptName("Concept.Components.BaseLicense.Name", "License")]
	public abstract class BaseLicense : ConceptComponent
	{
		#region Thread-Shared Properties

		/// <summary>
		/// Gets whether the license is valid. (Initial value: false)
		/// </summary>
		/// <value>
		/// True if the license is valid.
		/// </value>
		public bool IsValidThreadShared
		{
			get { return _isValidThreadShared; }
			set
			{
				// Only a real change raises ThreadSharedPropertyChanged, so assigning the same
				// value again notifies no listener.
				if (_isValidThreadShared != value)
				{
					_isValidThreadShared = value;
					DoThreadSharedPropertyChanged(IsValidThreadSharedPropertyName);
				}
			}
		}
		/// <summary>
		/// Name of the <see cref="IsValidThreadShared"/> property.
		/// </summary>
		public const string IsValidThreadSharedPropertyName = "IsValidThreadShared";
		/// <summary>
		/// Starts false, so a license reports itself invalid until something sets this property.
		/// </summary>
		private bool _isValidThreadShared = false;

		/// <summary>
		/// Gets the allowed features.
		/// </summary>
		/// <value>
		/// The allowed features.
		/// </value>
		public abstract IEnumerable<Feature> AllowedFeaturesThreadShared { get; }
		#endregion

		/// <summary>
		/// Gets or sets the description of this licence, for display it to the user in error case.
		/// </summary>
		/// <value>
		/// The description of this licence.
		/// </value>
		[ConceptSerialized]
		public string Description { get; set; }

		/// <summary>
		/// Gets the failure description of the second level validation. The value can changed
		/// by a background task.
		/// </summary>
		/// <value>
		/// The failure description.
		/// </value>
		public string FailureDescriptionThreadShared
		{
			get { return _failureDescriptionThreadShared; }
			set
			{
				if (_failureDescriptionThreadShared != value)
				{
					_failureDescriptionThreadShared = value;
					DoThreadSharedPropertyChanged(FailureDescriptionThreadSharedPropertyName);
				}
			}
		}
		/// <summary>
		/// Name of the <see cref="FailureDescriptionThreadShared"/> property.
		/// </summary>
		public const string FailureDescriptionThreadSharedPropertyName = "FailureDescriptionThreadShared";
		private string _failureDescriptionThreadShared;

		/// <summary>
		/// Occurs when a thread-shared property is changed.
		/// </summary>
		public event PropertyChangedEventHandler ThreadSharedPropertyChanged;

		/// <summary>
		/// Called when a property of this class is changed.
		/// </summary>
		/// <param name="propertyName">Name of the property changed.</param>
		protected void DoThreadSharedPropertyChanged(string propertyName)
		{
			// Listeners get this license as sender and only the property name, so they must read
			// the new value back from this instance.
			if (ThreadSharedPropertyChanged != null)
				ThreadSharedPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Each concrete license decides how validity is checked. This class does not store the
		/// result in IsValidThreadShared.
		/// </summary>
		public abstract bool Validate();
	}

	public abstract class BaseLicenseKey : BaseLicense
	{
		/// <summary>
		/// Gets or sets the license key (eg: AAA-BBB-CCC).
		/// </summary>
		/// <value>
		/// The license key (eg: AAA-BBB-CCC).
		/// </value>
		[ConceptSerialized]
		public string Key
		{
			get { return _key; }
			set
			{
				if (_key != value)
				{
					_key = value;
					// Key changes use the ordinary property-change notification, not the
					// thread-shared event used above.
					DoPropertyChanged(KeyPropertyName);
				}
			}
		}
		public const string KeyPropertyName = "Key";
		private string _key;
	}

	[IntlConceptName("Concept.Components.BaseLicenseParameters.Name", "Licenses Parameters")]
	public class BaseLicenseParameters : ConceptDynamicList<BaseLicenseParameter>
	{
	}
}
