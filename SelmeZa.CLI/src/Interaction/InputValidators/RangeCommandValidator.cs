/*
 * Base class for range-style command validators, giving derived validators helpers that parse size
 * strings with SizeHelper and turn negative values, zero counts or parse exceptions into localized
 * failures on the shared context.
 */
using System;
using FluentValidation;
using SelmeZa.CLI.Interaction.Settings;
using SelmeZa.Common;

namespace SelmeZa.CLI.Interaction.InputValidators
{
    public class RangeCommandValidator<T> : AbstractValidator<T> where T : RangeCommandSettings
    {
        /// <summary>
        /// Any exception from GetByteSize is reported as a generic error without its text; a zero
        /// offset is accepted.
        /// </summary>
        protected static void ValidateByteOffset(string byteOffset, ValidationContext<T> context)
        {
            try
            {
                var byteOffsetValue = SizeHelper.GetByteSize(byteOffset);
                if (byteOffsetValue < 0)
                {
                    context.AddFailure(Str.Get("CLI_ByteOffset_Negative"));
                }
            }
            catch
            {
                context.AddFailure(Str.Get("CLI_ByteOffset_Error"));
            }
        }

        protected static void ValidateByteCount(string bytesCount, ValidationContext<T> context)
        {
            try
            {
                var byteCount = SizeHelper.GetByteSize(bytesCount);
                if (byteCount < 0)
                {
                    context.AddFailure(Str.Get("CLI_BytesCount_Negative"));
                }
                else if (bytesCount != null && byteCount == 0)
                {
                    context.AddFailure(Str.Get("CLI_BytesCount_Zero"));
                }
            }
            catch (Exception e)
            {
                // The exception message follows a blank line so the user sees why the size could
                // not be parsed.
                context.AddFailure(
                    Str.Get("CLI_BytesCount_Error") + Environment.NewLine + Environment.NewLine + e.Message);
            }
        }
    }
}
