/*
 * Named numeric format kinds, from currency to engineering notation with unit.
 */
namespace Concept.Utils
{
	public enum StringFormatSpecifier
   {
		Currency,
		Decimal,
		Exponential,
		FixedPoint,
		General,
		Number,
		Percent,
		RoundTrip,
		Hexadecimal,
		EngineeringWithUnit
	}
}
