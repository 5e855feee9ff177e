using System;
using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Interfaces.DB;

public interface IApplicationSettingsRepository : IDatabaseRepository<ApplicationSettingsEntity>
{
    /// <summary>
    /// Fires after every ModifyAndNotify call with the just-persisted entity.
    /// Lets any code that mutates settings trigger a responsive broadcast
    /// without knowing who subscribed.
    /// </summary>
    event EventHandler<ApplicationSettingsEntity> SettingsUpdated;

    /// <summary>
    /// Unlike FindLast, this never leaves the caller without a settings row.
    /// </summary>
    ApplicationSettingsEntity FindLastOrCreate();

    /// <summary>
    /// Atomic read-modify-write: the callback receives the freshest row, mutates it,
    /// and the repository persists and fires SettingsUpdated. Use this anywhere a
    /// setting needs to change without losing concurrent edits.
    /// </summary>
    void ModifyAndNotify(Action<ApplicationSettingsEntity> change);
}
