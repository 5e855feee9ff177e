/*
 * Classifies a drive's health; Unknown is the default value zero.
 */
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.DriveDetails;

public enum HealthState
{
    Unknown,
    Healthy,
    Wearing,
    Attention
}
