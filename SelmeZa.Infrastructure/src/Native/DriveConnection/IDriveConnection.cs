namespace SelmeZa.Infrastructure.Native.DriveConnection;

/// <summary>
/// How commands reach one drive: the drive number it has now and fresh handles to it.
/// </summary>
public interface IDriveConnection
{
    /// <summary>
    /// The physical drive number, negative when no drive is connected.
    /// </summary>
    int CurrentDriveNumber { get; }

    DriveIoHandle OpenForQuery();

    DriveIoHandle OpenForCommands();
}
