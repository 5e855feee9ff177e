/*
 * Record holding a single flag that marks a mount target.
 */
namespace SelmeZa.BL.Settings;

public record MountTargetSettings
{
	public bool IsMountTarget { get; set; }
}
