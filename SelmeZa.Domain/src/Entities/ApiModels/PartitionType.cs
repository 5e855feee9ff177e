/*
 * Partition kinds; NotAllocated is 0, so a default value reads as unallocated.
 */
namespace SelmeZa.Domain.Entities.ApiModels;

public enum PartitionType
{
    NotAllocated,
    Unknown,
    BasicData,
    EFI,
    Recovery,
    MicrosoftReserved
}
