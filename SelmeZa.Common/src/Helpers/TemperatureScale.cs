/*
 * Names the two temperature scales a value can use, Celsius and Fahrenheit.
 */
namespace SelmeZa.Common.Helpers
{
	public enum TemperatureScale
	{
		Celsius,
		Fahrenheit
	}
}
