namespace SelmeZa.BL.Erase;

/// <summary>
/// Picks the byte a random overwrite pass writes, as a two-digit hex pattern.
/// </summary>
public static class RandomPassPattern
{
	/// <summary>
	/// Any byte value 0 to 255, e.g. 10 gives "0A".
	/// </summary>
	public static string PickByte() =>
		Random.Shared.Next(256).ToString("X2");
}
