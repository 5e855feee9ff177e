namespace SelmeZa.Domain.Entities.UserInteraction;

/// <summary>
/// У каждого запроса есть своя логика, процесс будет ее учитывать, UI просто выводит описание
/// </summary>
public enum UserRequest
{
    /// <summary>
    /// Members are numbered from 0 in declaration order; inserting one shifts every later value.
    /// </summary>
    TargetDeviceContainsData,
    ContinueLastSession,
    ContinueWithSmallTarget,
    RestoreSplitFileExist,
    BackupTargetIsDrive,
    RestoreSourceIsDrive,
    DeleteRowsFromDonePanel,
    UnplugBootDriveClone,
    BitlockerBackup,
    ContinueRestoreWithRangeOrSmallTarget,
    ResumeWithOnlineTarget,
    RunningSanitize,
}
