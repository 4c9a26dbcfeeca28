/*
 * Two-member enum, with Integer as 0 and Double as 1.
 */
using System;

namespace Concept.Utils.Wpf
{
	public enum SupportedTypes
	{
		Integer, 
		Double,
	}
}
