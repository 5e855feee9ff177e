/*
 * Turns the backup target argument into a FileId. The base parser splits off the schema and the
 * path, and the path is then used either as a directory to hold a generated file or as the file
 * name itself. A generated name is the source model and serial joined by a space, followed by
 * .zip, .zst or .raw according to the flags. An explicit file name only gets .zip or .zst appended
 * when the matching flag is set and the name is not already of that type.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Interfaces;
using SelmeZa.CLI.Interaction.Settings;

namespace SelmeZa.CLI.Interaction.Commands
{
    public class BackupTargetPathParser : CommonPathParser
    {
        private readonly IFileOperation __FileOperation;
        private readonly IFileInfoService __FileInfoService;

        public BackupTargetPathParser(IFileOperation fileOperation, IFileInfoService fileInfoService)
        : base(false)
        {
            __FileOperation = fileOperation;
            __FileInfoService = fileInfoService;
        }

        public Result<FileId, string> Parse(BackupCommandSettings settings, DeviceId sourceId)
        {
            var commonPathResult = base.Parse(settings.Target);

            if (commonPathResult.IsFailure)
            {
                return Result.Failure<FileId, string>(commonPathResult.GetError()!);
            }

            var (schema, path) = commonPathResult.GetValue();

            char separator = path.DeriveDirectorySeparator();
            string targetPath;

            // There are three cases. A trailing separator means a directory, so the generated name
            // is appended directly. An existing directory without a trailing separator gets a
            // separator first. Anything else is taken as the file path. For example, "D:\bk\" with
            // model ABC, serial 42 and the zip flag becomes "D:\bk\ABC 42.zip". Reading the last
            // character needs a non-empty parsed path.
            if (path[path.Length - 1] == separator)
            {
                targetPath = $"{path}{sourceId.Model} {sourceId.Serial}{GetTargetExtension(settings)}";
            }
            else if (DirectoryExists(path))
            {
                targetPath = $"{path}{separator}{sourceId.Model} {sourceId.Serial}{GetTargetExtension(settings)}";
            }
            else
            {
                targetPath = AppendCompressionExtension(path, settings);
            }

            return Result.Success<FileId, string>(FileId.FromParts(schema, targetPath));
        }

        private string AppendCompressionExtension(string path, BackupCommandSettings settings)
        {
            // The zip flag is checked before the zstd flag. Without either flag, the path is
            // returned as typed, and GetCompressionMethod later decides the compression from that
            // name.
            if (settings.IsZip && !__FileInfoService.IsZip(path))
            {
                return path + ".zip";
            }

            if (settings.IsZstd && !__FileInfoService.IsZstd(path))
            {
                return path + ".zst";
            }

            return path;
        }

        private static string GetTargetExtension(BackupCommandSettings settings)
        {
            // Zip takes precedence over zstd when both flags are set, and with neither flag the
            // generated file gets .raw.
            if (settings.IsZip)
            {
                return ".zip";
            }

            if (settings.IsZstd)
            {
                return ".zst";
            }

            return ".raw";
        }

        private bool DirectoryExists(string path)
        {
            // Blocks on the asynchronous existence check, passing a default cancellation token.
            return __FileOperation.IsDirectoryExistsAsync(path, default).GetAwaiter().GetResult();
        }
    }
}
