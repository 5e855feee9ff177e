/*
 * Keeps one recent-settings document for backup, restore, clone and erase in LiteDB, plus a cached
 * copy in memory. The constructor loads or seeds the document, fills in missing sections from
 * defaults and normalizes the erase section. Update changes the cached copy and writes it back.
 * Get hands out clones, so callers can change the cached state only through Update.
 */
using LiteDB;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Entities.DB;
using SelmeZa.Domain.Entities.DB.ProcessSettings;
using SelmeZa.Domain.Entities.Erase;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Infrastructure.Services.LiteDB;

public class ProcessesRecentSettingsRepository
{
    /// <summary>
    /// This template is never stored or changed directly; each use takes a Clone, so edits to the
    /// live settings can't leak into the defaults.
    /// </summary>
    private static readonly ProcessesRecentSettingsEntity DEFAULT_SETTINGS = new()
    {
        BackupProcessSettings = new RecentBackupProcessSettings
        {
            RangeStart           = -1,
            RangeEnd             = -1,
            SaveRange            = false,
            IsZip                = false,
            IsZstd               = false,
            IsSplit              = false,
            SplitSize            = 0,
            RecentFolders        = new List<string>(),
            HashType             = DigestType.None,
        },
        RestoreProcessSettings = new RecentRestoreProcessSettings
        {
            RangeStart     = -1,
            RangeEnd       = -1,
            SaveRange      = false,
            RecentFolders  = new List<string>(),
            HashType       = DigestType.None,
            IsMountTarget  = true,
        },
        CloneProcessSettings = new RecentCloneProcessSettings
        {
            RangeStart    = -1,
            RangeEnd      = -1,
            SaveRange     = false,
            HashType      = DigestType.None,
            IsMountTarget = true,
        },
        EraseProcessSettings = new RecentEraseProcessSettings
        {
            RangeStart             = -1,
            RangeEnd               = -1,
            SaveRange              = false,
            IsMountTarget          = true,
            Pattern                = "00",
            Mode                   = ErasePlanMode.SinglePass,
            SinglePassPattern      = "00",
            Preset                 = ErasePlanPreset.Dod,
            PassDescriptors        = new List<string> { "00" },
            CustomPassDescriptors  = ErasePlan.CustomDefaultDescriptors().ToList(),
            FileSystemAfterErase   = FileSystemType.None,
        },
    };

    internal ILiteCollection<ProcessesRecentSettingsEntity> Storage { get; }

    /// <summary>
    /// Starts as a clone of the defaults and is replaced by the stored document when one loads.
    /// </summary>
    private readonly ProcessesRecentSettingsEntity __Settings = DEFAULT_SETTINGS.Clone();

    public ProcessesRecentSettingsRepository(ILiteDatabase liteDatabase,
        string tableName
    )
    {
        Storage = liteDatabase.GetCollection<ProcessesRecentSettingsEntity>(tableName);

        // If the collection is empty, the defaults clone is inserted as its only document.
        if (Storage.Query().Count() == 0)
        {
            Storage.Insert(__Settings);
        }
        else
        {
            try
            {
                __Settings = Storage.Query().First();

                // A stored document that lacks a section loads with that section null, and each
                // missing section gets a fresh default clone. These repairs are written to the
                // database only on the next Update.
                __Settings.BackupProcessSettings ??= DEFAULT_SETTINGS.BackupProcessSettings.Clone();
                __Settings.RestoreProcessSettings ??= DEFAULT_SETTINGS.RestoreProcessSettings.Clone();
                __Settings.CloneProcessSettings ??= DEFAULT_SETTINGS.CloneProcessSettings.Clone();
                __Settings.EraseProcessSettings ??= DEFAULT_SETTINGS.EraseProcessSettings.Clone();
            }
            catch
            {
                // Any failure while reading the stored document wipes the collection and inserts
                // __Settings. If First failed, __Settings is still the defaults clone; if a later
                // step failed, it is the stored object as it stood at that point.
                Storage.DeleteAll();
                Storage.Insert(__Settings);
            }
        }

        // Runs on every start, whichever path loaded the settings; the ! holds because every path
        // above leaves the erase section set.
        RecentEraseSettingsNormalizer.Normalize(__Settings.EraseProcessSettings!);
    }

    public void Update(Action<ProcessesRecentSettingsEntity> updateAction)
    {
        // The action gets the live cached object, not a clone. Storage.Update then matches the
        // document by its id and writes it back.
        updateAction.Invoke(__Settings);
        Storage.Update(__Settings);
    }

    public ProcessesRecentSettingsEntity Get()
        => __Settings.Clone();
}
