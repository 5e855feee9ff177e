/*
 * How much detail is available, ordered from Unavailable (0) to Full.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum DetailsAvailability
{
    Unavailable,
    Limited,
    Full,
}
