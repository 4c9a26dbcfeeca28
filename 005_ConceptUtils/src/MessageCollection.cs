/*
 * Collects messages as a list of strings and joins them, one per line, through Text.
 */
using System.Collections.Generic;
using System.Text;

namespace Concept.Utils
{

	public class MessageCollection : List<string>, IMessageCollector
	{
		public string Text
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				foreach (string message in this)
					builder.AppendLine(message);
				return builder.ToString();
			}
		}
		
		void IMessageCollector.Add(string message)
		{
		    Add(message);
		}
	}

}
