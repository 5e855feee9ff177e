/*
 * Kind of ATA self-test; Other is 0 and the default value.
 */
namespace SelmeZa.Domain.Entities.Details;

public enum AtaSelfTestType
{
    Other,
    Short,
    Extended,
    Conveyance,
    Selective,
}
