/*
 * Validates backup command settings before the command runs, using FluentValidation rules declared
 * in the constructor. Offset and count checks are handed to the shared range helpers of the base
 * class. Source, target, hash type and split size each get their own rule, and a final
 * whole-object rule rejects conflicting combinations. The Source rule can also write to the
 * settings it is validating, so declaration order matters.
 */
using System;
using System.Linq;
using FluentValidation;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Devices;
using SelmeZa.Domain.Entities;

namespace SelmeZa.CLI.Interaction.InputValidators;

public class BackupCommandValidator : RangeCommandValidator<BackupCommandSettings>
{
    public BackupCommandValidator(IDeviceService deviceService, IFileInfoService fileInfoService)
    {
        RuleFor(x => x.ByteOffset).Custom((byteOffset, context) =>
        {
            ValidateByteOffset(byteOffset, context);
        });

        RuleFor(x => x.ByteCount).Custom((bytesCount, context) =>
        {
            ValidateByteCount(bytesCount, context);
        });
        
        RuleFor(x => x.Source).NotEmpty().WithMessage(Str.Get("Specify_Source_Value"));
            
        // Runs only when the target is non-null and IsEmpty() holds. The source must be longer
        // than two characters and equal the part before the first '&' of some device's SystemId
        // from a quick device query. In that case a placeholder target argument is set.
        // FluentValidation runs rules in declaration order by default, so the Target rules below
        // run after this assignment.
        RuleFor(x => x.Source).Custom((source, context) =>
        {
            var settings = context.InstanceToValidate;
            if (settings.Target != null && settings.Target.IsEmpty()
                && source.Length > 2 && deviceService.GetDevices(GetDevicesRequest.QuickRequest)
                    .Any(d => d.SystemId.Split('&')[0] == source))
            {
                // Approach work with shell tab completion
                settings.TargetArgument = "_"; 
            }
        });

        RuleFor(x => x.Target).NotEmpty().WithMessage(Str.Get("Specify_Target_Value"));
        
        RuleFor(x => x.Target).Custom((target, context) =>
        {
            if (string.IsNullOrEmpty(target))
            {
                context.AddFailure(Str.Get("Specify_Target_Value"));
            }
            else
            {
                // The loop stops as soon as both slash kinds have been seen, since nothing more is
                // needed to decide the mixed case.
                bool hasForward = false, hasBack = false;
                var span = target.AsSpan();
                foreach (var c in span)
                {
                    if (c == '/') hasForward = true;
                    else if (c == '\\') hasBack = true;
                    if (hasForward && hasBack) break;
                }

                if (hasForward && hasBack)
                {
                    context.AddFailure(Str.Get("CLI_Target_MixedSlashes"));
                }
                else if (target.Length >= 2 && target[1] == ':')
                {
                    // A second character of ':' is read as a drive prefix, so "D:\img" passes and
                    // "1:\img" fails. Mixed-slash targets never reach this check.
                    if (!char.IsAsciiLetter(target[0]))
                    {
                        context.AddFailure(Str.Get("CLI_Target_InvalidDriveLetter"));
                    }
                }
        
                // This check is separate from the chain above, so a target with a schema and mixed
                // slashes gets two failures.
                if (FileId.HasSchema(target) && hasBack)
                {
                    context.AddFailure(Str.Get("URI_Backslashes_NotValid"));
                }
            }
        });
            
        RuleFor(x => x.HashType).NotEmpty().WithMessage(Str.Get("Specify_Hash_Value"));
        
        RuleFor(x => x.HashType).Custom((hash, context) =>
        {
            if (hash is null)
            {
                context.AddFailure(Str.Get("Specify_Hash_Value"));
                return;
            }
            // Comparison is case-insensitive: the input and each DigestType name are lower-cased
            // before matching.
            hash = hash.ToLower();
            if(!Enum.GetValues<DigestType>().Any(e => e.ToString().ToLower() == hash))
            {
                context.AddFailure(Str.Get("Specify_Hash_Value"));
            }
        });
        
        RuleFor(x => x.SplitSize).Custom((splitSize, context) =>
        {
            // Null or exactly "0" skips every split check; any other text must parse to a size.
            if (splitSize is not null && splitSize != "0")
            {
                try
                {
                    var byteSize = Common.SizeHelper.GetByteSize(splitSize);
                    // A negative parse result with a leading '-' is reported as negative. Any
                    // other negative result is reported as exceeding the upper limit.
                    if (byteSize < 0)
                    {
                        if (splitSize.StartsWith("-"))
                        {
                            context.AddFailure(Str.Get("CLI_SplitSize_Negative"));
                        }
                        else
                        {
                            context.AddFailure(Str.Get("CLI_SplitSize_MoreThan100TB"));
                        }   
                        
                        return;
                    }

                    // The accepted range is 1,000,000,000 to 100,000,000,000,000 bytes, both ends
                    // inclusive. For example, 999,999,999 is rejected here.
                    if (byteSize < 1_000_000_000L)
                    {
                        context.AddFailure(Str.Get("CLI_SplitSize_LessThan1GB"));
                        return;
                    }
                    
                    if (byteSize > 100_000_000_000_000L)
                    {
                        context.AddFailure(Str.Get("CLI_SplitSize_MoreThan100TB"));
                        return;
                    }
                }
                catch (Exception)
                {
                    // Any exception from parsing becomes a single generic split-size failure.
                    context.AddFailure(Str.Get("CLI_SplitSize_Error"));
                }
            }
        });
        
        // Each check returns after its failure, so at most one combination error is reported. The
        // order is: source given as both argument and option, then target given as both, then zip
        // with zstd, then split with zstd.
        RuleFor(x => x).Custom((settings, context) =>
        {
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
            if (settings.IsZip && settings.IsZstd)
            {
                context.AddFailure(Str.Get("CLI_ZipAndZstd_Conflict"));
                return;
            }
            // Splitting with zstd reuses the zip/zstd conflict message.
            if (settings.SplitSize != null && settings.SplitSize != "0" && settings.IsZstd)
            {
                context.AddFailure(Str.Get("CLI_ZipAndZstd_Conflict"));
            }

        });
    }
}
