/*
 * Estimates power-on hours from SMART attribute 9 on older drives. GetPoweredOnTime reads the ATA
 * major version and the cleaned model and firmware, and GetDeviceTimeType uses them to pick the
 * unit the counter counts in. It then adjusts the counter for two special cases, and
 * GetHoursFromValue divides it down to hours. Model checks are case-insensitive substring matches,
 * tried in a fixed order where the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

public static class LegacyDevicePowerOnTimeCalculator
{
    private enum DeviceTimeType
    {
        Hours,
        Minutes,
        HalfMinutes,
        Seconds,
        TenMinutes,
        Milliseconds
    }

    private const byte POWER_ON_HOURS_ATTRIBUTE = 9;

    public static long GetPoweredOnTime(ATA_IDENTIFY_DEVICE identify, IReadOnlyDictionary<byte, SmartAttributeReading> readings)
    {
        // A drive without attribute 9 yields 0, not an error.
        if (!readings.TryGetValue(POWER_ON_HOURS_ATTRIBUTE, out var attr))
            return 0;

        string model = identify.CleanModel();
        string firmware = identify.CleanFirmware();
        DeviceTimeType timeType = GetDeviceTimeType(model, firmware, identify.SerialAtaCapabilities, GetAtaMajorVersion(identify));

        long rawValue = attr.Raw;
        // b0 to b2 hold the low three raw bytes and are used only by the millisecond conversion
        // below.
        byte b0 = (byte)(rawValue & 0xFF);
        byte b1 = (byte)((rawValue >> 8) & 0xFF);
        byte b2 = (byte)((rawValue >> 16) & 0xFF);
        // Only the low 32 bits count, e.g. raw 0x000100000064 gives 100.
        long value = rawValue & 0xFFFFFFFF;

        if (IsSsdIndlinx(readings))
        {
            // When IsSsdIndlinx holds, the counter comes from the Worst and Normalized fields
            // instead of the raw bytes, e.g. Worst 1 and Normalized 44 give 300.
            value = attr.Worst * 256 + attr.Normalized;
        }

        // A counter of at least 0xDA000 that was to be read as hours is taken instead as
        // milliseconds: the low three raw bytes minus 0x0DA753.
        if (timeType == DeviceTimeType.Hours && value >= 0xDA000)
        {
            value = b2 * 256 * 256 + b1 * 256 + b0 - 0x0DA753;
            timeType = DeviceTimeType.Milliseconds;
        }
        else if (model.ToUpperInvariant().Contains("INTEL") && value >= 0xDA000)
        {
            // Models containing INTEL get the same conversion whatever unit GetDeviceTimeType
            // chose.
            value = b2 * 256 * 256 + b1 * 256 + b0 - 0x0DA753;
            timeType = DeviceTimeType.Milliseconds;
        }

        return GetHoursFromValue(timeType, value);
    }

    /// <summary>
    /// Walks the IDs in ascending order and skips 0, 1, 9, 12, 184, 195 and 196. The first ID of
    /// 197 or more ends the walk with true, and any other ID below 197 gives false; an empty
    /// dictionary also gives true.
    /// </summary>
    private static bool IsSsdIndlinx(IReadOnlyDictionary<byte, SmartAttributeReading> readings)
    {
        foreach (byte id in readings.Keys.OrderBy(id => id).ToArray())
        {
            if (id <= 0 || id == 1 || id == 9 || id == 12 || id == 184 || id == 195 || id == 196)
                continue;
            if (id >= 197)
                break;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Integer division truncates, e.g. 250 half-minutes give 2 hours and 65 ten-minute units give
    /// 10.
    /// </summary>
    private static long GetHoursFromValue(DeviceTimeType timeType, long value) => timeType switch
    {
        DeviceTimeType.Hours => value,
        DeviceTimeType.Seconds => value / 3600,
        DeviceTimeType.Milliseconds => value / 3_600_000,
        DeviceTimeType.Minutes => value / 60,
        DeviceTimeType.HalfMinutes => value / 120,
        DeviceTimeType.TenMinutes => value / 6,
        _ => throw new ArgumentException($"Out of range value for {nameof(DeviceTimeType)}: {timeType}")
    };

    private static DeviceTimeType GetDeviceTimeType(string model, string firmware, ushort serialAtaCapabilities, int majorVersion)
    {
        // Use both SATA capability bits.
        bool isSataCapable = (serialAtaCapabilities & 8) != 0 || (serialAtaCapabilities & 4) != 0;
        string modelUpper = model.ToUpperInvariant();

        if (modelUpper.Contains("FUJITSU"))
        {
            // Fujitsu drives below ATA major version 8 count seconds.
            return majorVersion < 8 ? DeviceTimeType.Seconds : DeviceTimeType.Hours;
        }
        if (modelUpper.Contains("HITACHI_DK"))
            return DeviceTimeType.Minutes;
        if (modelUpper.Contains("MAXTOR"))
        {
            // Maxtor drives with neither SATA bit count minutes, except the 6H, 7H500, 6L0 and 4K
            // families.
            if (!isSataCapable && !modelUpper.Contains("MAXTOR 6H") && !modelUpper.Contains("MAXTOR 7H500") &&
                !modelUpper.Contains("MAXTOR 6L0") && !modelUpper.Contains("MAXTOR 4K"))
                return DeviceTimeType.Minutes;
            return DeviceTimeType.Hours;
        }
        if (modelUpper.Contains("SAMSUNG"))
        {
            if (isSataCapable)
                return DeviceTimeType.Hours;

            // The last three firmware characters parse as a signed number, so firmware ending in
            // -25 falls in the -39 to -23 window and counts half-minutes.
            if (firmware.Length >= 3 && int.TryParse(firmware[^3..], out int firmwareSubVersion) &&
                firmwareSubVersion >= -39 && firmwareSubVersion <= -23)
                return DeviceTimeType.HalfMinutes;

            if (modelUpper.Contains("SAMSUNG SV") || modelUpper.Contains("SAMSUNG SP") ||
                modelUpper.Contains("SAMSUNG HM") || modelUpper.Contains("SAMSUNG MP"))
                return DeviceTimeType.HalfMinutes;

            return DeviceTimeType.Hours;
        }

        // The whole firmware string must parse as an invariant-culture number below 1.059, e.g.
        // 1.05 qualifies while 1.1 or a non-numeric string does not.
        bool hasKnownLowFw = double.TryParse(firmware, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double fwNum) && fwNum < 1.059;
        if (((modelUpper.Contains("CFD_CSSD-S6TM128NMPQ") || modelUpper.Contains("CFD_CSSD-S6TM256NMPQ"))
                && (firmware.Contains("VM21") || firmware.Contains("VN21")))
            || ((modelUpper.Contains("PX-128M2P") || modelUpper.Contains("PX-256M2P")) && hasKnownLowFw)
            || (modelUpper.Contains("CORSAIR PERFORMANCE PRO", StringComparison.Ordinal) && hasKnownLowFw))
        {
            return DeviceTimeType.TenMinutes;
        }

        // A3 may appear anywhere in the model, not only right after the family name.
        if ((modelUpper.Contains("INTEL SSDSC2CW") && modelUpper.Contains("A3"))
            || (modelUpper.Contains("INTEL SSDSC2BW") && modelUpper.Contains("A3"))
            || (modelUpper.Contains("INTEL SSDSC2CT") && modelUpper.Contains("A3")))
        {
            return DeviceTimeType.Milliseconds;
        }

        return DeviceTimeType.Hours;
    }

    private static int GetAtaMajorVersion(ATA_IDENTIFY_DEVICE identify)
    {
        ushort major = identify.MajorVersion;
        if (major == 0 || major == 0xFFFF)
            return 0;

        // Returns the highest set bit from 14 down to 1, e.g. 0x01F0 gives 8; bits 0 and 15 are
        // ignored.
        for (int i = 14; i >= 1; i--)
        {
            if (((major >> i) & 1) > 0)
                return i;
        }

        return 0;
    }
}
