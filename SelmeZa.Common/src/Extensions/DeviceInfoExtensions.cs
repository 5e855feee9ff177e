using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Extensions;

public static class DeviceInfoExtensions
{
    /// <summary>
    /// Whether an identify answer (model and serial) comes from this drive. Only letters and digits
    /// are compared, case-insensitively, so padding and dashes don't matter; an empty value on either
    /// side is not held against the drive.
    /// </summary>
    public static bool IsSameDrive(this DeviceInfo deviceInfo, string model, string serial)
        => IsSameValue(deviceInfo.Model, model) && IsSameValue(deviceInfo.Serial, serial);

    private static bool IsSameValue(string stored, string actual)
    {
        var left = Normalize(stored);
        var right = Normalize(actual);
        return left.Length == 0 || right.Length == 0 || string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
    }

    private static string Normalize(string value)
        => string.IsNullOrEmpty(value) ? string.Empty : new string(value.Where(char.IsLetterOrDigit).ToArray());
}
