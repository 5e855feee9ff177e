/*
 * Parses a restore command's Source argument with the shared path parser. The resulting pair of an
 * emulator or source id and an inner file path is combined into a FileId.
 */
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common.Helpers;
using SelmeZa.Common.Entities;

namespace SelmeZa.CLI.Interaction.Commands
{
    public class RestoreSourcePathParser : CommonPathParser
    {
        public RestoreSourcePathParser() : base(true) { }

        public Result<FileId, string> Parse(RestoreCommandSettings settings)
        {
            var parsed = base.Parse(settings.Source);
            if (parsed.IsFailure)
            {
                // The base parser's error text is passed through unchanged.
                return Result.Failure<FileId, string>(parsed.GetError());
            }
            var (emulatorOrSourceId, innerFilePath) = parsed.GetValue();
            var fileId = FileId.FromParts(emulatorOrSourceId, innerFilePath);
            return Result.Success<FileId, string>(fileId);
        }
    }
}
