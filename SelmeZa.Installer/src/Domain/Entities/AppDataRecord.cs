using System;

namespace SelmeZa.Domain.Entities
{
    /// <summary>
    /// Stored as Base64 JSON. Properties missing from stored JSON keep the defaults shown here.
    /// </summary>
    public record AppDataRecord
    {
        /// <summary>
        /// Gets or sets a value indicating the state of the telemetry.
        /// </summary>
        /// <value><c>true</c> if the telemetry is enabled; <c>false</c> if the telemetry is disabled.</value>
        public bool IsTelemetryEnabled { get; set; } = false;

        /// <summary>
        /// Indicates whether the application path should be added to the system PATH variable.
        /// </summary>
        public bool AddToSystemPath { get; set; } = false;

        /// <summary>
        /// Gets or sets the version associated with this entity.
        /// </summary>
        public int Version { get; set; } = 1;
    }
}
