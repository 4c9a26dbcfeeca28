using Concept.Model;
using IntlText=Concept.Utils.IntlText;

namespace Concept.Components
{
    /// <summary>
    /// Factory for io mappings of type T
    /// </summary>
    public class IoTechnologyFactory<T> : BaseIoTechnologyFactory where  T : ConceptElement
    {
        /// <summary>
        /// The _factory
        /// </summary>
        readonly ConceptFactory _factory;

        /// <summary>
        /// Initializes a new instance of the <see cref="IoTechnologyFactory&lt;T&gt;"/> class.
        /// </summary>
        public IoTechnologyFactory()
        {
            // Marks the factory for serialization with the project.
            Options |= ConceptOptions.Serialized;
            // CreateObject delegates to this ConceptFactory, giving a linked item its mapping of
            // type T.
            _factory = new ConceptFactory(typeof(T));
        }

		#region Implementation of IFactory

		/// <summary>
		/// Creates the object.
		/// </summary>
		/// <returns></returns>
		public override ConceptElement CreateObject()
		{
			return _factory.CreateObject();
		}
		#endregion Implementation of IFactory
    }
}
