/*
 * Collects a drive's address limits: the current maximum LBA from the IDENTIFY data, the native
 * maximum from READ NATIVE MAX ADDRESS, the maximum stored in the DCO data and, failing a native
 * value, the accessible maximum. Each query is made only when the IDENTIFY data flags support for
 * it. A null answer through a USB bridge is logged at debug level together with the bridge's
 * failure text.
 */
using Microsoft.Extensions.Logging;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Services.Devices.Access;
using System.Runtime.Versioning;

namespace SelmeZa.Infrastructure.Services.Devices;

/// <summary>
/// Reads the HPA and DCO limits configured inside the drive.
/// </summary>
[SupportedOSPlatform("windows")]
public class AtaMaxAddressService(ILogger<AtaMaxAddressService> logger) {

    /// <summary>
    /// The DCO maximum LBA is eight little-endian bytes starting at byte 6, so DCO data shorter
    /// than 14 bytes is rejected.
    /// </summary>
    private const int DcoMaxAddressOffset = 6;
    private const int DcoMaxAddressSize = 8;

    private ILogger<AtaMaxAddressService> __Logger = logger;

    public CapacityLimitInfo GetCapacityLimitInfo(AtaDrive drive) {
        AtaPassport passport = drive.Passport;
        ATA_IDENTIFY_DEVICE identify = passport.Identify;

        // The sector count is a count, not an address: 1,000,000 sectors give a current maximum
        // LBA of 999,999, and a zero count gives 0.
        ulong currentMaxLba = (ulong)(identify.SectorCount() > 0 ? identify.SectorCount() - 1 : 0);

        ulong? nativeMaxLba = ReadNativeMaxAddress(drive, in identify);

        ulong? dcoMaxLba = ReadDcoMaxAddress(drive, in identify);
        // The accessible maximum is queried only when the native query is unsupported or returns
        // nothing.
        ulong? accessibleMaxLba = nativeMaxLba ?? ReadAccessibleMaxAddress(drive, in identify);

        CapacityLimitInfo info = new(
            currentMaxLba: currentMaxLba,
            nativeMaxLba: nativeMaxLba,
            dcoMaxLba: dcoMaxLba,
            accessibleMaxLba: accessibleMaxLba
        );

        __Logger?.LogDebug(
            "Max addresses of {Model}: current {Current}, native {Native}, DCO {Dco}, accessible {Accessible}",
            identify.CleanModel(),
            info.CurrentMaxLba,
            info.NativeMaxLba,
            info.DcoMaxLba,
            info.AccessibleMaxLba
        );

        return info;
    }

    private ulong? ReadNativeMaxAddress(AtaDrive drive, in ATA_IDENTIFY_DEVICE identify) {
        if (!identify.HPASupported()) {
            return null;
        }

        ulong? address = drive.ReadNativeMaxAddress(identify.IsLba48Supported(), out string failure);

        LogBridgeFailure(drive, "READ NATIVE MAX ADDRESS", address, failure);

        return address;
    }

    private ulong? ReadAccessibleMaxAddress(AtaDrive drive, in ATA_IDENTIFY_DEVICE identify) {
        if (!identify.AMASupported()) {
            return null;
        }

        ulong? address = drive.ReadAccessibleMaxAddress(out string failure);

        LogBridgeFailure(drive, "ACCESSIBLE MAX ADDRESS CONFIGURATION", address, failure);

        return address;
    }

    private void LogBridgeFailure(AtaDrive drive, string command, ulong? value, string failure) {
        // Failures on directly attached drives are not logged here.
        if (value == null && drive.IsUsbBridge) {
            __Logger?.LogDebug(
                "{Command} not answered through USB bridge of {Model} => {Failure}",
                command,
                drive.Passport.Identify.CleanModel(),
                failure
            );
        }
    }

    private static ulong? ReadDcoMaxAddress(AtaDrive drive, in ATA_IDENTIFY_DEVICE identify) {
        if (!identify.DCOSupported()) {
            return null;
        }

        byte[]? data = drive.ReadDco();

        if (data == null || data.Length < DcoMaxAddressOffset + DcoMaxAddressSize) {
            return null;
        }

        ulong value = 0;

        for (int i = 0; i < DcoMaxAddressSize; i++) {
            // Byte i is shifted left by 8*i bits: 0x10 at offset 6, 0x27 at offset 7 and zeros
            // after them give 0x2710, which is 10,000.
            value |= (ulong)data[DcoMaxAddressOffset + i] << (8 * i);
        }

        return value;
    }

}
