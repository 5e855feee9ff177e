/*
 * Block size category; Default is 0 and the enum's default value.
 */
namespace SelmeZa.Common.Models.BadBlock;

public enum BlockType
{
    Default,
    Small,
}
