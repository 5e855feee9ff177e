/*
 * Validates the parsed settings of the erase command through FluentValidation rules registered in
 * the constructor, reusing the inherited byte offset and byte count checks. Simple rules cover the
 * target, the shape of the hex pattern, the erase mode name and the file system name.
 * Mode-dependent rules consult the EraseOptionCompatibility tables to report options the selected
 * mode does not accept, options that exclude each other, and options missing a required companion.
 * For overwrite modes the pass plan is parsed from the settings, and its error becomes a failure.
 */
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;
using SelmeZa.Common.Extensions;
using System;
using System.Linq;
using FluentValidation;
using FluentValidation.Validators;

namespace SelmeZa.CLI.Interaction.InputValidators
{
    public class EraseCommandValidator : RangeCommandValidator<EraseCommandSettings>
    {
        public EraseCommandValidator() : base()
        {
            // Offset and count arrive as raw strings, so the base class helpers parse them and
            // report negative, zero or unparsable values.
            RuleFor(x => x.ByteOffset).Custom((byteOffset, context) =>
            {
                ValidateByteOffset(byteOffset, context);
            });

            RuleFor(x => x.ByteCount).Custom((bytesCount, context) =>
            {
                ValidateByteCount(bytesCount, context);
            });

            RuleFor(x => x.Target).NotEmpty().WithMessage(Str.Get("Specify_Target_Value"));

            // Only a pattern that was supplied but is empty fails here; a null pattern counts as
            // not given.
            RuleFor(x => x.Pattern)
                .Must(x => !x.IsEmpty())
                .When(x => x.Pattern != null)
                .WithMessage(Str.Get("CLI_Erase_PatternEmpty"));

            // Hex digits pair up into bytes, so an odd length such as "A5F" (3 characters) is
            // rejected before the hex check runs.
            When(x => !x.Pattern.IsEmpty(), () =>
            {
                RuleFor(x => x.Pattern)
                    .Must(x => x.Length % 2 == 0)
                    .WithMessage(Str.Get("CLI_Erase_PatternIsOdd"));

                RuleFor(x => x.Pattern)
                    .Must(x => Helper.IsHex(x))
                    .WithMessage(Str.Get("CLI_Erase_PatternInvalid"));
            });

            When(x => !x.EraseMode.IsEmpty(), () =>
            {
                RuleFor(x => x.EraseMode)
                    .Must(EraseModeParser.IsSupported)
                    .WithMessage(Str.Get("CLI_Erase_ModeInvalid", EraseModeParser.Names));
            });

            // Mode-dependent checks are skipped for an unrecognised mode, so the user sees only
            // the invalid-mode message instead of a follow-on error for every option.
            When(x => x.EraseMode.IsEmpty() || EraseModeParser.IsSupported(x.EraseMode), () =>
            {
                RuleFor(x => x).Custom(ValidateOptionsForMode);

                RuleFor(x => x).Custom(ValidateOptionConflicts);

                RuleFor(x => x).Custom(ValidateOptionRequirements);

                // In sanitize_overwrite mode the pattern may hold at most 8 hex characters, that
                // is 4 bytes; "A5A5A5A5A5" has 10 characters and fails.
                RuleFor(x => x.Pattern)
                    .Must(x => x.Length <= 8)
                    .When(x => !x.Pattern.IsEmpty() && IsMode(x, "sanitize_overwrite"))
                    .WithMessage(x => Str.Get(
                        "CLI_Erase_SanitizePatternTooLong",
                        EraseOptionCompatibility.DisplayFlag(EraseOptionCompatibility.RuleOf(EraseOption.Pattern), x),
                        4,
                        8,
                        "sanitize_overwrite"));
            });

            When(x => EraseModeParser.Resolve(x.EraseMode).IsOverwrite(), () =>
            {
                RuleFor(x => x).Custom((settings, context) =>
                {
                    ErasePassPlan passPlan = ErasePassPlanParser.Parse(settings);

                    if (!passPlan.IsValid)
                        context.AddFailure(passPlan.Error);
                });
            });

            // The comparison ignores case, so "NTFS" and "exFAT" both pass.
            When(x => !x.FileSystemAfterErase.IsEmpty(), () =>
            {
                RuleFor(x => x.FileSystemAfterErase)
                    .Must(x =>
                        x.Equals("ntfs", StringComparison.OrdinalIgnoreCase) ||
                        x.Equals("exfat", StringComparison.OrdinalIgnoreCase))
                    .WithMessage(Str.Get("CLI_Erase_FileSystemInvalid"));
            });

            // A target given both as a positional argument and through --target is ambiguous and
            // is rejected.
            RuleFor(x => x).Custom((settings, context) =>
            {
                if (!string.IsNullOrEmpty(settings.TargetArgument) &&
                    !string.IsNullOrEmpty(settings.TargetOption))
                {
                    context.AddFailure(Str.Get("CLI_Erase_TargetSpecifiedTwice", "--target"));
                }
            });
        }

        /// <summary>
        /// Compares the canonical name returned by EraseModeParser.GetName against a mode literal.
        /// </summary>
        private static bool IsMode(EraseCommandSettings settings, string mode)
        {
            return EraseModeParser.GetName(settings.EraseMode) == mode;
        }

        /// <summary>
        /// Reports one failure for each specified option whose rule does not list the current mode,
        /// and names the modes that do accept it.
        /// </summary>
        private static void ValidateOptionsForMode(
            EraseCommandSettings settings,
            ValidationContext<EraseCommandSettings> context)
        {
            var mode = EraseModeParser.GetName(settings.EraseMode);

            foreach (var optionRule in EraseOptionCompatibility.Specified(settings))
            {
                if (optionRule.Modes.Contains(mode))
                    continue;

                var displayName = EraseOptionCompatibility.DisplayFlag(optionRule, settings);
                context.AddFailure(Str.Get(
                    "CLI_Erase_OptionNotForMode",
                    displayName,
                    mode,
                    string.Join(", ", optionRule.Modes)));
            }
        }

        /// <summary>
        /// A requirement applies only when its option was specified and is allowed in the current
        /// mode, so an option already reported by ValidateOptionsForMode is not reported again for
        /// a missing companion.
        /// </summary>
        private static void ValidateOptionRequirements(
            EraseCommandSettings settings,
            ValidationContext<EraseCommandSettings> context)
        {
            var mode = EraseModeParser.GetName(settings.EraseMode);

            foreach (var requirement in EraseOptionCompatibility.Requirements)
            {
                var optionRule = EraseOptionCompatibility.RuleOf(requirement.Option);
                var requiredRule = EraseOptionCompatibility.RuleOf(requirement.Requires);

                if (!optionRule.IsSpecified(settings) || !optionRule.Modes.Contains(mode))
                    continue;

                // The requirement is met once the companion option is present; its value is not
                // checked here.
                if (requiredRule.IsSpecified(settings))
                    continue;

                context.AddFailure(Str.Get(
                    requirement.MessageKey,
                    EraseOptionCompatibility.DisplayFlag(optionRule, settings),
                    EraseOptionCompatibility.DisplayFlag(requiredRule, settings)));
            }
        }

        /// <summary>
        /// Conflicts ignore the mode; each specified option yields at most one failure that lists
        /// every excluded option also present.
        /// </summary>
        private static void ValidateOptionConflicts(
            EraseCommandSettings settings,
            ValidationContext<EraseCommandSettings> context)
        {
            foreach (var conflict in EraseOptionCompatibility.Conflicts)
            {
                var optionRule = EraseOptionCompatibility.RuleOf(conflict.Option);

                if (!optionRule.IsSpecified(settings))
                    continue;

                var conflictingSpecified = conflict.Excludes
                    .Select(EraseOptionCompatibility.RuleOf)
                    .Where(rule => rule.IsSpecified(settings))
                    .Select(rule => EraseOptionCompatibility.DisplayFlag(rule, settings))
                    .ToArray();

                // No failure when none of the excluded options were given.
                if (conflictingSpecified.Length == 0)
                    continue;

                var displayName = EraseOptionCompatibility.DisplayFlag(optionRule, settings);
                // Two clashing flags appear joined as "--a and --b".
                context.AddFailure(Str.Get(
                    conflict.MessageKey,
                    displayName,
                    string.Join(" and ", conflictingSpecified)));
            }
        }
    }
}
