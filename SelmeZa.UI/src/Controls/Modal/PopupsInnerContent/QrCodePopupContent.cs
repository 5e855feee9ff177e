/*
 * Holds a QR popup's text plus a resource key, and looks the key up as a vector geometry in the
 * running application's resources.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;

namespace SelmeZa.UI.Controls.Modal.PopupsInnerContent
{
    public sealed record QrCodePopupContent
    {
        public required string Caption { get; init; }
        public required string Description { get; init; }
        public required string Address { get; init; }
        public required string QrCodeGeometryKey { get; init; }

        /// <summary>
        /// Gives null if no application is running, the key is missing, or the resource is not a
        /// Geometry; the lookup repeats on every read.
        /// </summary>
        public Geometry? QrCode => Application.Current
            ?.TryGetResource(QrCodeGeometryKey, out object resource) == true
            ? resource as Geometry : null;
    }
}
