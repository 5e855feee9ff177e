/*
 * Exposes optional mount target settings that implementers allow to be set.
 */
namespace SelmeZa.BL.Settings;

public interface IWithMountSettings
{
    MountTargetSettings? MountTargetSettings { get; set; }
}
