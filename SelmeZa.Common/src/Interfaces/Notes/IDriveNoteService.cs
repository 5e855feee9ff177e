/*
 * Reads and writes notes for each drive, keyed by model and serial, with DeviceInfo overloads that
 * forward to them and an event for note changes.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Notes;

public interface IDriveNoteService
{
    public const int MAX_LENGTH = 2000;

    event EventHandler<string> NoteChanged;

    public bool CanHaveNote(DeviceInfo device) => CanHaveNote(device?.Serial);
    bool CanHaveNote(string serial);

    /// <summary>
    /// A null device yields a null note, and SetNote with a null device does nothing.
    /// </summary>
    string GetNote(DeviceInfo device) => (device is null) ? null : GetNote(device.Model, device.Serial);
    string GetNote(string model, string serial);

    void SetNote(DeviceInfo device, string text)
    {
        if (device != null)
            SetNote(device.Model, device.Serial, text);
    }

    void SetNote(string model, string serial, string text);
}
