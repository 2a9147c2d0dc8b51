/*
 * Units of measure that grid snapping can use.
 */
namespace ProGrids
{
	public enum SnapUnit
	{
		Meter,
		Centimeter,
		Millimeter,
		Inch,
		Foot,
		Yard,
		Parsec
	}
}
