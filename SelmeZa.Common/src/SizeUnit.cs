/*
 * Lists size units from bytes up to terabytes in ascending order.
 */
namespace SelmeZa.Common
{
	public enum SizeUnit
	{
		B,
		KB,
		MB,
		GB,
		TB
	}
}
