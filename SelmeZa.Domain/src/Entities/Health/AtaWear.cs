/*
 * Pairs the chosen wear attribute with its remaining life; used percentage is 100 minus remaining.
 */
using SelmeZa.Domain.Entities.Details;

namespace SelmeZa.Domain.Entities.Health;

public sealed record AtaWear(SmartAttributeInfo Attribute, int RemainingPercentage)
{
    public int UsedPercentage => 100 - RemainingPercentage;
}
