using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// License key information/selection component.
	/// </summary>
	[ConceptSmallImage(typeof(ConceptLicenseKey), "Images/ConceptLicenseKey16x16.png")]
	[ConceptLargeImage(typeof(ConceptLicenseKey), "Images/ConceptLicenseKey64x64.png")]
	public abstract class ConceptLicenseKey : BaseLicenseKey
	{
		/// <summary>
		/// Filled only through AddFeatureGroup. Being readonly, the list instance is never replaced
		/// after construction.
		/// </summary>
		protected readonly List<FeaturesGroup> FeaturesGroups;
		protected ConceptLicenseKey()
		{
			FeaturesGroups = new List<FeaturesGroup>();
		}

		#region Public Control Properties

		/// <summary>
		/// Gets or sets the name of the company.
		/// </summary>
		/// <value>
		/// The name of the company.
		/// </value>
		[ConceptSerialized]
		public string CompanyName
		{
			get { return _companyName; }
			set
			{
				if (_companyName != value)
				{
					_companyName = value;
					DoPropertyChanged(CompanyNamePropertyName);
				}
			}
		}
		public const string CompanyNamePropertyName = "CompanyName";
		private string _companyName;

		/// <summary>
		/// Gets or sets the username of the license.
		/// </summary>
		/// <value>
		/// The username of the license.
		/// </value>
		[ConceptSerialized]
		public string Username
		{
			get { return _username; }
			set
			{
				if (_username != value)
				{
					_username = value;
					DoPropertyChanged(UsernamePropertyName);
				}
			}
		}
		public const string UsernamePropertyName = "Username";
		private string _username;

		/// <summary>
		/// Gets or sets the name of the application.
		/// </summary>
		/// <value>
		/// The name of the application.
		/// </value>
		public string ApplicationName { get; set; }

		/// <summary>
		/// Gets or sets the product image.
		/// </summary>
		/// <value>
		/// The product image.
		/// </value>
		public Uri ProductImage { get; set; }

		/// <summary>
		/// Gets or sets the product URL.
		/// </summary>
		/// <value>
		/// The product URL.
		/// </value>
		public string ProductUrl { get; set; }
		#endregion

		/// <summary>
		/// Adds a feature group with a displayed name.
		/// </summary>
		/// <param name="groupName">The displayed name of the feature group.</param>
		/// <returns>
		/// The <see cref="FeaturesGroup"/> created.
		/// </returns>
		public virtual FeaturesGroup AddFeatureGroup(string groupName)
		{
			// Groups are appended in call order and group names are not checked for duplicates;
			// only feature names within one group are.
			FeaturesGroup group = new FeaturesGroup(groupName);
			FeaturesGroups.Add(group);
			return group;
		}

		/// <summary>
		/// Adds a feature group with a displayed name and features included in the group.
		/// </summary>
		/// <param name="groupName">The displayed name of the feature group.</param>
		/// <param name="features">The features of the feature group created.</param>
		/// <returns>
		/// The <see cref="FeaturesGroup"/> created.
		/// </returns>
		public FeaturesGroup AddFeatureGroup(string groupName, IEnumerable<Feature> features)
		{
			// This calls the virtual overload, so an override of the single-argument version also
			// runs here before any feature is added.
			FeaturesGroup group = AddFeatureGroup(groupName);
			// A duplicate feature name throws part way through, leaving the group already
			// registered with the earlier features in it.
			foreach (var feature in features)
				group.AddFeature(feature);
			return group;
		}
	}

	/// <summary>
	/// A group of feature.
	/// </summary>
	public class FeaturesGroup
	{
		private readonly List<Feature> _features = new List<Feature>();

		/// <summary>
		/// Initializes the feature group.
		/// </summary>
		/// <param name="name">The name of the group displayed in the UI.</param>
		public FeaturesGroup(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Gets or sets a displayed name of the feature group.
		/// </summary>
		/// <value>
		/// The displayed name of the feature group.
		/// </value>
		public string Name { get; set; }

		/// <summary>
		/// Gets the features.
		/// </summary>
		/// <value>
		/// The features.
		/// </value>
		public IEnumerable<Feature> Features
		{
			get
			{
				lock (_features)
				{
					// Returns the live list, not a copy, so features added later also show up
					// through this value.
					return _features;
				}
			}
		}

		/// <summary>
		/// Adds the specified feature to this group.
		/// </summary>
		/// <param name="feature">The feature.</param>
		public void AddFeature(Feature feature)
		{
			lock (_features)
			{
				// Names compare ordinally and ignore case, so "Export" and "EXPORT" count as one
				// feature. A second such add throws and leaves the list unchanged.
				if (_features.Any(f => string.Compare(f.Name, feature.Name, StringComparison.OrdinalIgnoreCase) == 0))
					throw new ConceptException(string.Format("It's not allowed to duplicate feature in the same group. Featute : {0}", feature.Name));
				_features.Add(feature);
			}
		}

		/// <summary>
		/// Adds a new feature to this group.
		/// </summary>
		/// <param name="featureEnum">The feature enum.</param>
		/// <returns>The feature created.</returns>
		public Feature AddNewFeature(Enum featureEnum)
		{
			// The feature name is the enum member name, so renaming a member changes the stored
			// name.
			var feature = new Feature { Name = featureEnum.ToString(), Description = (IntlText)ConceptUtilsUtils.GetEnumDetailsAttributeText(featureEnum) };
			AddFeature(feature);
			return feature;
		}

		/// <summary>
		/// Adds new features to this group with an enumeration type.
		/// </summary>
		/// <param name="featuresEnumType">Type of the features enum.</param>
		/// <returns>The list of feature created.</returns>
		public List<Feature> AddNewFeatures(Type featuresEnumType)
		{
			List<Feature> features = new List<Feature>();
			var enuns = (Enum)Activator.CreateInstance(featuresEnumType);
			// Two members with the same underlying value format to the same name, so the second
			// one throws as a duplicate.
			foreach (var feature in Enum.GetValues(featuresEnumType))
				features.Add(AddNewFeature((Enum)feature));
			return features;
		}
	}

	/// <summary>
	/// Contains prerequisite information to generate license from the client side.
	/// </summary>
	[ConceptVisible(false)]
	public class LicenseCreationData : ConceptComponent
	{
		#region Local Value

		private static List<InfosClientData> _localInfosClientDatas;
		public static IEnumerable<InfosClientData> LocalInfosClientDatas
		{
			get
			{
				// Computed once and then reused for the life of the process, so adapter changes
				// after first use are not reflected.
				if (_localInfosClientDatas == null)
				{
					_localInfosClientDatas = GenerateInfosClientDatas();
				}
				return _localInfosClientDatas;
			}
		}

		private static List<InfosClientData> GenerateInfosClientDatas()
		{
			List<InfosClientData> infoClientTypes = new List<InfosClientData>();
			System.Net.NetworkInformation.NetworkInterface[] interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
			List<string> names = new List<string>();
			foreach (System.Net.NetworkInformation.NetworkInterface nic in interfaces)
			{
				// Only Wi-Fi and Ethernet-family adapters count; loopback, tunnel and other
				// adapter types are left out.
				if ((nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211) ||
					(nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet) ||
					(nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet3Megabit) ||
					(nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetFx) ||
					(nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.FastEthernetT) ||
					(nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.GigabitEthernet))
				{
					var mac = nic.GetPhysicalAddress().ToString();
					// The adapter name is part of the entry name, so several adapters give
					// distinct entries.
					var infoClient = new InfosClientData { Name = "Mac Adress [" + nic.Name + "]", Value = mac };
					infoClientTypes.Add(infoClient);
				}
			}
			// Always appended last, so the list is never empty, even on a machine with no matching
			// adapter.
			var infoClientApplicationName = new InfosClientData { Name = "ApplicationName", Value = AppDomain.CurrentDomain.FriendlyName };
			infoClientTypes.Add(infoClientApplicationName);
			return infoClientTypes;
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseCreationData"/> class.
		/// </summary>
		public LicenseCreationData()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseCreationData"/> class.
		/// </summary>
		/// <param name="features">The features.</param>
		public LicenseCreationData(IEnumerable<Feature> features)
		{
			foreach (InfosClientData infosClientData in LocalInfosClientDatas)
			{
				// The shared cached entries are renamed in place before being added, so their
				// names can change from one instance to the next.
				infosClientData.Name = InfosClientDatas.GenerateUniqueName(infosClientData, infosClientData.Name);
				InfosClientDatas.Add(infosClientData);
			}
			RefreshFeatures(features);
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the list of client info.
		/// </summary>
		/// <value>
		/// The info client types list.
		/// </value>
		[ConceptAutoCreate]
		public ConceptStaticList<InfosClientData> InfosClientDatas { get; set; }

		/// <summary>
		/// Gets or sets the list of available features.
		/// </summary>
		/// <value>
		/// The list of available features.
		/// </value>
		[ConceptAutoCreate]
		public ConceptStaticList<Feature> AvailableFeatures { get; set; }

		/// <summary>
		/// Refreshes the features.
		/// </summary>
		/// <param name="features">The features.</param>
		public void RefreshFeatures(IEnumerable<Feature> features)
		{
			// Clears first, so the call replaces the features rather than merging them. An empty
			// sequence leaves no features.
			AvailableFeatures.Clear();
			foreach (var feature in features)
				AvailableFeatures.Add(feature);
		}
		#endregion
	}
}
