/*
 * Preference contract with a node name, read from and saved to a data-store node.
 */
using System;

namespace Concept.Utils
{
	public interface IUserPreference
	{
		String NodeName { get;}
		void ReadFrom(IDataStoreNode node, IMessageCollector messages);
		void SaveTo(IDataStoreNode node);
	}
}
