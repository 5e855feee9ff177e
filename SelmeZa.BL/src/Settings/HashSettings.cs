/*
 * Record holding the digest type to use for hashing.
 */
using SelmeZa.Domain.Entities;


namespace SelmeZa.BL.Settings;

public record HashSettings
{
	public DigestType HashType { get; set; }
}
