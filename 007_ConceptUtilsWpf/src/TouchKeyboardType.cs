/*
 * Two keyboard kinds: AlphaNumeric is 0 (default), Numeric is 1.
 */
namespace Concept.Utils.Wpf
{
	public enum TouchKeyboardType
	{
		AlphaNumeric,
		Numeric
	}
}
