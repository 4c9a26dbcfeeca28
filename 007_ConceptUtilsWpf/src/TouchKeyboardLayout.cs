/*
 * Five layout members, German as 0, numbered implicitly in order.
 */
namespace Concept.Utils.Wpf
{
	public enum TouchKeyboardLayout
	{
		German,
		French,
		Swiss_French,
		Swiss_German,
		USA
	}
}
