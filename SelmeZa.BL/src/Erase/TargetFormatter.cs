/*
 * Formats the erased target with the chosen file system through the format provider. Preprocessing
 * is set to Formatting for the call and reset to None afterwards, whether or not the call
 * succeeds. Any exception from the provider is wrapped, and the wrapper's message depends on
 * whether the device service still reports the target as attached.
 */
using SelmeZa.BL.Process;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Exceptions;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Common.Interfaces.Partitions;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.BL.Erase;

/// <summary>
/// Formats the freshly erased target. A failure surfaces as
/// <see cref="FileSystemFormatFailedException"/>.
/// </summary>
internal sealed class TargetFormatter
{
	FileSystemType __FileSystem;
	IDevice __Target;
	DeviceId __TargetId;
	IDataSourceFormatProvider __FormatProvider;
	IDeviceService __DeviceService;
	Preprocessing __Preprocessing;

	public TargetFormatter(
		FileSystemType fileSystem,
		IDevice target,
		DeviceId targetId,
		IDataSourceFormatProvider formatProvider,
		IDeviceService deviceService,
		Preprocessing preprocessing)
	{
		__FileSystem = fileSystem;
		__Target = target;
		__TargetId = targetId;
		__FormatProvider = formatProvider;
		__DeviceService = deviceService;
		__Preprocessing = preprocessing;
	}

	public async Task Format()
	{
		__Preprocessing.PreprocessingType = PreprocessingType.Formatting;
		try
		{
			await __FormatProvider.Format(__Target, __FileSystem, string.Empty);
		}
		catch (Exception e)
		{
			// Tell a failed format apart from a target that is no longer attached.
			throw new FileSystemFormatFailedException(FailureMessage(), e);
		}
		finally
		{
			__Preprocessing.PreprocessingType = PreprocessingType.None;
		}
	}

	/// <summary>
	/// Attachment is checked while the failure is being handled, so the message reflects the
	/// device's state after the exception.
	/// </summary>
	string FailureMessage() => __DeviceService.IsAttached(__TargetId)
		? Str.Get("Erase_FileSystemFormat_Failed", __FileSystem)
		: Str.Get("Erase_FileSystemFormat_DeviceGone", __FileSystem);
}
