using System;
using Concept.Utils;

namespace Concept.Model
{
    /// <summary>
    /// Factory for ConceptElement that are provided by a Provider (like a ConceptDynamicList)
    /// </summary>
    public class ConceptProvidedFactory : ConceptFactory
    {
        /// <summary>
        /// Default format for displaying a provided factory
        /// </summary>
        public const string DisplayNameDefault = "{0} - {1}";

        /// <summary>
        /// Separator for the {0} replacement key in the default format
        /// </summary>
        public const string DisplayNameSeparatorDefault = " - ";

        /// <summary>
        /// Default format to represent the ProviderFactory together with its provider
        /// </summary>
        public const string DisplayProviderFactoryName = "{0} - {1}";

        /// <summary>
        /// Default format to represent a factory that depends on a provider
        /// </summary>
        public const string DisplayFactoryName = "{1}";


        /// <summary>
        /// Provider must be set before SetDisplayNameFormat, which reads Provider.DisplayName.
        /// </summary>
        public ConceptProvidedFactory(Type type, ConceptElement provider) : base(type)
        {
            Provider = provider;
            SetDisplayNameFormat(DisplayNameDefault);
        }

        private IntlText _displayName;

        /// <summary>
        /// Provider of which to reference the factory
        /// </summary>
        public ConceptElement Provider { get; private set; }

        /// <summary>
        /// Id to uniquely identify the ProvideFactory among all other factories
        /// </summary>
        public override string Id
        {
            get
            {
                // Prefixing the provider name lets the same factory type be registered once per
                // provider; for provider "A" and base id "X" the id is "A\X".
                return Provider.Name + "\\" + base.Id;
            }
        }

        public override Concept.Utils.IntlText DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        /// <summary>
        /// The display text is built once from the provider's and the base factory's names as
        /// format arguments {0} and {1}; later name changes are not picked up.
        /// </summary>
        public void SetDisplayNameFormat(string key, string defaultFormat)
        {
            _displayName = new IntlText(key, defaultFormat, Provider.DisplayName, base.DisplayName);
        }

        public void SetDisplayNameFormat(string format)
        {
            // An empty key means the text is not localized and only the given format is used.
            SetDisplayNameFormat(string.Empty, format);   
        }

        public void SetDisplayNameFormat(IntlText text)
        {
            SetDisplayNameFormat(text.ItemCode, text.DefaultText);
        }
    }
}
