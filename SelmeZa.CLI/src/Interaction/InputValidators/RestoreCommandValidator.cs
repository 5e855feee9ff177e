/*
 * Defines the FluentValidation rules for the restore command settings, all registered in the
 * constructor. They reject .iso sources and check the byte range through the base class helpers.
 * They require source, target and hash values and check the slashes and drive letter of the source
 * path. On the whole settings object, they reject a value given both as argument and as option,
 * and a source that is both zip and zstd. Zip and zstd are detected from the flags or from the
 * source name through the injected file info service.
 */
using System;
using System.Linq;
using FluentValidation;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.CLI.Interaction.InputValidators
{
    public class RestoreCommandValidator : RangeCommandValidator<RestoreCommandSettings>
    {
        public RestoreCommandValidator(IFileInfoService fileInfoService)
        {
            RuleFor(x => x.Source)
            .Custom((source, context) =>
            {
                // The check ignores case and trailing whitespace, so "image.ISO " fails. A null
                // source is skipped by this rule.
                if (source?.TrimEnd().ToLower().EndsWith(".iso") == true)
                {
                    context.AddFailure(Str.Get("Restore_IsoUnsupported_Text"));
                }
            });

            RuleFor(x => x.ByteOffset)
            .Custom((byteOffset, context) => { ValidateByteOffset(byteOffset, context); });

            RuleFor(x => x.ByteCount)
            .Custom((bytesCount, context) => { ValidateByteCount(bytesCount, context); });

            RuleFor(x => x.Source).NotEmpty().WithMessage(Str.Get("Specify_Source_Value"));

            RuleFor(x => x.Source)
            .Custom((source, context) =>
            {
                if (source == null)
                {
                    return;
                }

                bool hasForwardSlash = false;
                bool hasBackslash = false;

                // The scan stops once both kinds of slash have been seen, since no later character
                // can change the outcome.
                foreach (char c in source.AsSpan())
                {
                    if (c == '/')
                    {
                        hasForwardSlash = true;
                    }
                    else if (c == '\\')
                    {
                        hasBackslash = true;
                    }

                    if (hasForwardSlash && hasBackslash)
                    {
                        break;
                    }
                }

                // The drive letter rule runs only when the slashes are not mixed. For example,
                // "1:\img" fails as a bad drive letter, while "C:/a\b" fails only as mixed
                // slashes. The schema rule below is checked separately, so a source with a schema
                // and any backslash also fails.
                if (hasForwardSlash && hasBackslash)
                {
                    context.AddFailure(Str.Get("CLI_Source_MixedSlashes"));
                }
                else if (source.Length >= 2 && source[1] == ':' && !char.IsAsciiLetter(source[0]))
                {
                    context.AddFailure(Str.Get("CLI_Source_InvalidDriveLetter"));
                }

                if (FileId.HasSchema(source) && hasBackslash)
                {
                    context.AddFailure(Str.Get("URI_Backslashes_NotValid"));
                }
            });

            RuleFor(x => x.Target).NotEmpty().WithMessage(Str.Get("Specify_Target_Value"));
            RuleFor(x => x.HashType).NotEmpty().WithMessage(Str.Get("Specify_Hash_Value"));

            RuleFor(x => x.HashType)
            .Custom((hash, context) =>
            {
                if (hash == null)
                {
                    context.AddFailure(Str.Get("Specify_Hash_Value"));
                    return;
                }

                // Matching is case-insensitive against every DigestType name, so any casing of a
                // member name passes.
                hash = hash.ToLower();

                if (!Enum.GetValues<DigestType>().Any(e => e.ToString().ToLower() == hash))
                {
                    context.AddFailure(Str.Get("Specify_Hash_Value"));
                }
            });

            RuleFor(x => x)
            .Custom((settings, context) =>
            {
                // A value given both as a positional argument and as an option cannot be resolved.
                // The first such conflict adds its failure and ends this rule.
                if (!string.IsNullOrEmpty(settings.SourceArgument) && !string.IsNullOrEmpty(settings.SourceOption))
                {
                    context.AddFailure(Str.Get("CLI_CantRecognizeArgument"));
                    return;
                }

                if (!string.IsNullOrEmpty(settings.TargetArgument) && !string.IsNullOrEmpty(settings.TargetOption))
                {
                    context.AddFailure(Str.Get("CLI_CantRecognizeArgument"));
                    return;
                }

                // If source is null or empty, this is caught by the .NotEmpty() validator in RuleFor(x => x.Source).NotEmpty().
                // Return early to avoid passing null/empty to the file extension checks which expect non-null input.
                if (string.IsNullOrWhiteSpace(settings.Source))
                {
                    context.AddFailure(Str.Get("Specify_Source_Value"));
                    return;
                }

                // Each format counts as present when its flag is set or the file info service
                // recognises the source name. For example, source "disk.zst" with the zip flag
                // counts as both and fails.
                bool srcZip = settings.IsZip || fileInfoService.IsZip(settings.Source);
                bool srcZstd = settings.IsZstd || fileInfoService.IsZstd(settings.Source);

                if (srcZip && srcZstd)
                {
                    context.AddFailure(Str.Get("CLI_ZipAndZstd_Conflict"));
                }

            });
        }
    }
}
