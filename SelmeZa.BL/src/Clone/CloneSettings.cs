/*
 * Settings for a clone, adding hash and mount-target options to the base settings.
 */
using SelmeZa.BL.Settings;

namespace SelmeZa.BL.Clone;

public class CloneSettings : BaseSettings, IWithHashSettings, IWithMountSettings
{
    public HashSettings HashSettings { get; set; }
    public MountTargetSettings MountTargetSettings { get; set; }
}
