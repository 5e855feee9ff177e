/*
 * Turns the availability a service reports for one erase mode on one drive into a localized
 * message saying why the mode cannot run, or null when it can. Drive support is judged first, and
 * the message is picked from the unavailability reason. Only a supported mode is then checked
 * against its need to run under WinPE.
 */
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices.Erase;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase;

public sealed class EraseModeAvailabilityCheck
{
    private readonly IEraseModeAvailabilityService eraseModeAvailabilityService;
    private readonly IWinPEService winPEService;

    public EraseModeAvailabilityCheck(IEraseModeAvailabilityService availabilityService,
        IWinPEService winPeService)
    {
        eraseModeAvailabilityService = availabilityService;
        winPEService = winPeService;
    }

    public string UnavailableMessage(EraseMode mode, DeviceInfo deviceInfo)
    {
        var support = eraseModeAvailabilityService.GetAvailability(deviceInfo).Of(mode);
        string modeName = EraseModeExtensions.GetName(mode, deviceInfo.DeviceType);

        // Each listed reason maps to its own text; any other reason falls back to the generic
        // not-supported message.
        if (!support.IsSupported)
        {
            string reason = support.Reason switch
            {
                EraseUnavailableReason.BlockedByBridge => Str.Get("Erase_ConnectedThroughUsbBridge", modeName),
                EraseUnavailableReason.NotAllowedOverUsb => Str.Get("Erase_ModeNotAllowedOverUsb", modeName),
                // A USB drive that cannot report its mode support may be hidden behind a bridge.
                EraseUnavailableReason.Unreadable =>
                    deviceInfo.BusType == StorageBusType.Usb
                        ? Str.Get("Erase_ConnectedThroughUsbBridge", modeName)
                        : Str.Get("Erase_ModeSupportUnreadable", modeName),
                _ => Str.Get("Erase_ModeNotSupportedByDrive", modeName)
            };

            return reason;
        }

        // Reached only for a supported mode, so a mode that is both unsupported and WinPE-only
        // reports its support reason.
        if (support.RequiresWinPe && !winPEService.IsRunningInWinPE())
            return Str.Get("Erase_ModeRequiresWinPe", modeName);

        return null;
    }
}
