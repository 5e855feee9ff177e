/*
 * Holds the compression and split-size choice for backup output files. The choice is either
 * deserialized as two flags or derived from a compression method, and the extension reports
 * whether either flag is set.
 */
using System.Text.Json.Serialization;
using SelmeZa.Domain;
using SelmeZa.Domain.Entities;


namespace SelmeZa.BL.Settings;

public record BackupTargetFilesSettings
{
	[JsonConstructor]
	public BackupTargetFilesSettings(bool isZip, bool isZstd, long splitSize)
	{
		IsZip = isZip;
		IsZstd = isZstd;
		SplitSize = splitSize;
	}

	/// <summary>
	/// ZLIB sets IsZip and ZSTD sets IsZstd; any other method leaves both false, so IsCompressed
	/// returns false for it.
	/// </summary>
	public BackupTargetFilesSettings(CompressionMethod compressionFormat, long splitSize)
	{
		IsZip = compressionFormat == CompressionMethod.ZLIB;
		IsZstd = compressionFormat == CompressionMethod.ZSTD;
		SplitSize = splitSize;
	}

	public bool IsZip { get; private set; }

	public bool IsZstd { get; private set; }

	public long SplitSize { get; private set; }
}


public static class BackupTargetFilesSettingsExtensions
{
	public static bool IsCompressed(this BackupTargetFilesSettings settings)
		=> settings.IsZip || settings.IsZstd;
}
