/*
 * Stores sanitize statuses reported per device path in a case-insensitive concurrent map, where a
 * later report replaces an earlier one.
 */
using System.Collections.Concurrent;

using SelmeZa.Common.Interfaces.Devices.Erase.Sanitize;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.CLI.Interaction.Commands;

/// <summary>
/// Collects the statuses of already-running sanitizes, keyed by device path.
/// </summary>
public sealed class FoundRunningSanitizes : IRunningSanitizeHandler
{
	private readonly ConcurrentDictionary<string, SanitizeStatus?> __Found =
		new(StringComparer.OrdinalIgnoreCase);

	public void Found(string devicePath, SanitizeStatus? status)
	{
		__Found[devicePath] = status;
	}

	public SanitizeStatus? Of(DeviceInfo device)
	{
		// The result is null for a device without a path, for a path never reported, and for a
		// path reported with a null status.
		return device.DevicePath != null && __Found.TryGetValue(device.DevicePath, out var status)
			? status
			: null;
	}
}
