/*
 * Validates clone command settings with FluentValidation rules set up in the constructor. It
 * shares the base-class range helpers and the Source placeholder behaviour with the backup
 * validator. Target is only checked for being non-empty, and there are no split or compression
 * rules.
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

public class CloneCommandValidator : RangeCommandValidator<CloneCommandSettings>
{
    public CloneCommandValidator(IDeviceService deviceService)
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
            
        // This can write a placeholder target argument during validation when the source equals
        // the first '&'-separated part of a device SystemId. FluentValidation runs rules in
        // declaration order by default, so the placeholder is set before the Target rule runs.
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
            
        RuleFor(x => x.HashType).NotEmpty().WithMessage(Str.Get("Specify_Hash_Value"));
        
        RuleFor(x => x.HashType).Custom((hash, context) =>
        {
            // A null hash is left to the NotEmpty rule above, so no second message is added here.
            if (hash is null)
            {
                return;
            }
            // Both sides are lower-cased, so the match against DigestType names ignores case.
            if(!Enum.GetValues<DigestType>().Any(e => e.ToString().ToLower() == hash.ToLower()))
            {
                context.AddFailure(Str.Get("Specify_Hash_Value"));
            }
        });
        
        // The source conflict returns early, so a source conflict and a target conflict are never
        // both reported.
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
                
            }
        });
    }
}
