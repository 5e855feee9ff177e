namespace SelmeZa.UI.Services
{
    using System.Collections.Generic;

    using SelmeZa.BL.Erase;
    using SelmeZa.BL.Settings;
    using SelmeZa.Common.Entities;
    using SelmeZa.Common.Extensions;
    using SelmeZa.Domain.Entities.Erase;
    using SelmeZa.Domain.Enums;
    using SelmeZa.UI.Controls.Modal.ViewModels;

    /// <summary>
    /// Constructs <see cref="EraseSettings"/> values.
    /// </summary>
    public class EraseSettingsFactory
    {
        /// <summary>
        /// Creates erase settings from the selected plan and UI options.
        /// </summary>
        public EraseSettings Create(NameId targetId, ErasePlanSelection plan, EraseOptionViewModel options) =>
            Create(targetId, plan.Mode, plan.EffectivePreset, plan.Descriptors, options);

        /// <summary>
        /// Creates single-pass sanitize or zero-fill settings over the whole drive when <paramref name="mode"/> is not an overwrite mode.
        /// When <paramref name="mode"/> is an overwrite mode, the settings are built from <paramref name="plan"/>.
        /// </summary>
        public EraseSettings Create(NameId targetId, EraseMode mode, ErasePlanSelection plan, string sanitizePattern, EraseOptionViewModel options)
        {
            // Overwrite modes ignore sanitizePattern and take mode, preset and descriptors from
            // the plan.
            if (mode.IsOverwrite())
            {
                return Create(targetId, plan, options);
            }

            // A non-overwrite mode other than Sanitize becomes a zero fill, using the single
            // descriptor "00".
            string text = mode == EraseMode.SanitizeOverwrite ? sanitizePattern : "00";

            // A single descriptor gives a one-pass plan.
            IReadOnlyList<string> descriptors = [text];

            // Sanitize and zero-fill always cover the whole drive from offset 0, ignoring any byte
            // range chosen in the options, and they use the whole-drive file system choice.
            EraseSettings processSettings = new ProcessSettingsBuilder()
                .WithTarget(targetId)
                .WithRangeSettings(0, options.DriveSizeInBytes, false)
                .WithMountTargetSettings(options.IsMountTarget)
                .WithShutdownOnSuccess(options.ShutdownOnSuccess)
                .WithEraseMode(mode)
                .WithErasePlanMode(ErasePlanMode.SinglePass)
                .BuildEraseSettings(ErasePlan.FromDescriptors(descriptors), options.SelectedFileSystemForWholeDrive);

            return processSettings;
        }


        /// <summary>
        /// Creates erase settings from an explicit plan mode, preset and pass descriptors over the selected byte range.
        /// </summary>
        public EraseSettings Create(
            NameId targetId,
            ErasePlanMode mode,
            ErasePlanPreset preset,
            IReadOnlyList<string> passDescriptors,
            EraseOptionViewModel options)
        {
            // The range is inclusive of BytesEnd, so its length is 1 + end - start; for example
            // start 0 and end 511 give 512 bytes. The third flag passes on whether the user
            // changed the range.
            EraseSettings processSettings = new ProcessSettingsBuilder()
                .WithTarget(targetId)
                .WithRangeSettings(options.BytesStart, 1 + options.BytesEnd - options.BytesStart, options.IsDiskRangedChanged)
                .WithMountTargetSettings(options.IsMountTarget)
                .WithShutdownOnSuccess(options.ShutdownOnSuccess)
                .WithErasePlanPreset(preset)
                .WithErasePlanMode(mode)
                .BuildEraseSettings(ErasePlan.FromDescriptors(passDescriptors), options.SelectedFileSystem);

            return processSettings;
        }
    }
}
