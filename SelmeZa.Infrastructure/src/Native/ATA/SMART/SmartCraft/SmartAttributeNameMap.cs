/*
 * Resolves SMART attribute IDs to display names and raw-value formats by picking the most specific
 * table entry for a drive family, its SSD flag and a firmware string. One static table, keyed by
 * value-equal records, holds every entry. The family given at construction stays fixed for the
 * instance and decides which keys are tried. Both public lookups go through one private resolver.
 * It builds an ordered list of candidate keys, from firmware-specific down to the bare attribute
 * ID, and returns the first one present. When nothing matches, the name comes back null and the
 * format falls back to Raw48.
 */
namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

/// <summary>
/// The family may be null. Lookups then reach only entries keyed by index alone, because the table
/// has no entry with a null family, SSD false and a firmware string. Instances hold no mutable
/// state, so repeated calls with the same arguments give the same answer.
/// </summary>
public class SmartAttributeNameMap(DriveFamily family) : ISmartAttributeNameMap
{
	/// <summary>
	/// Read on every lookup and never reassigned, so one map instance answers for a single drive
	/// family only. A caller handling drives of different families needs a separate instance per
	/// family.
	/// </summary>
	private readonly DriveFamily __Family = family;

	/// <summary>
	/// Lookup key. Because it is a record, two keys are equal only when Index, Family, SSD and
	/// Firmware all match, with Family compared through DriveFamily's own equality. The defaults
	/// make new SmartIndex(n) the generic entry for ID n. SSD is part of the key, so an entry
	/// written with SSD true is never found for a family whose IsSSD is false, and the reverse also
	/// holds.
	/// </summary>
	private sealed record SmartIndex(int Index, DriveFamily Family = null, bool SSD = false, string Firmware = null);

	/// <summary>
	/// Table value. Format defaults to Raw48, which is also what GetFormat returns when no entry
	/// matches, so an entry without an explicit format decodes the same way as a missing entry.
	/// Inside this class the name Attribute refers to this nested record, not System.Attribute.
	/// </summary>
	private sealed record Attribute(string Name, RawFormat Format = RawFormat.Raw48);

	/// <summary>
	/// Entries use indexer initializers, so a key repeated later in the list silently replaces the
	/// earlier value instead of throwing. Otherwise entry order has no effect, because the resolver
	/// looks keys up directly. Keys fall into four tiers: index only (generic), index with SSD true
	/// and a null family (any SSD), index with a family, and index with a family plus firmware. The
	/// only firmware-specific entries are SsdHP ones for a single firmware string. To override a
	/// name, add a key at the tier that should win. Precedence comes from the resolver's candidate
	/// order, not from this list.
	/// </summary>
	private static readonly Dictionary<SmartIndex, Attribute> __AttributesMap = new()
	{
		[new SmartIndex(1)] = new Attribute("Read error rate"),
		[new SmartIndex(2)] = new Attribute("Throughput performance"),
		[new SmartIndex(3)] = new Attribute("Spin up time", RawFormat.Raw16OptRaw16),
		[new SmartIndex(4)] = new Attribute("Number of spin-up times"),
		[new SmartIndex(5)] = new Attribute("Reallocated sectors count", RawFormat.Raw16OptRaw16),
		[new SmartIndex(6)] = new Attribute("Read channel margin"),
		[new SmartIndex(7)] = new Attribute("Seek error rate"),
		[new SmartIndex(8)] = new Attribute("Seek performance"),
		[new SmartIndex(9)] = new Attribute("Power-on time", RawFormat.Raw24OptRaw8),
		[new SmartIndex(10)] = new Attribute("Spin-up retries"),
		[new SmartIndex(11)] = new Attribute("Calibration retries"),
		[new SmartIndex(12)] = new Attribute("Power Cycles"),
		[new SmartIndex(13)] = new Attribute("Soft read error rate"),
		[new SmartIndex(18)] = new Attribute("Head Health Self Assessment"),
		[new SmartIndex(99)] = new Attribute("Average FHC (all heads)"),
		[new SmartIndex(100)] = new Attribute("Minimum FHC"),
		[new SmartIndex(100, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(101)] = new Attribute("Maximum FHC"),
		[new SmartIndex(101, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(148, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(149, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(167, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(169, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(184)] = new Attribute("End to End Error"),
		[new SmartIndex(187)] = new Attribute("Reported Uncorrectable"),
		[new SmartIndex(188)] = new Attribute("Command Time Out"),
		[new SmartIndex(189)] = new Attribute("High Fly Writes"),
		[new SmartIndex(190)] = new Attribute("Airflow Temperature", RawFormat.TempMinMax),
		[new SmartIndex(191)] = new Attribute("G-Sensor trigger rate"),
		[new SmartIndex(192)] = new Attribute("Power-off retract count"),
		[new SmartIndex(193)] = new Attribute("Load/unload cycle count"),
		[new SmartIndex(194)] = new Attribute("HDA Temperature", RawFormat.TempMinMax),
		[new SmartIndex(194, SSD: true)] = new Attribute("Temperature", RawFormat.TempMinMax),
		[new SmartIndex(195)] = new Attribute("Hardware ECC recovered"),
		[new SmartIndex(196)] = new Attribute("Reallocate event count", RawFormat.Raw16OptRaw16),
		[new SmartIndex(197)] = new Attribute("Current pending sectors"),
		[new SmartIndex(198)] = new Attribute("Offline scan UNC sectors"),
		[new SmartIndex(199)] = new Attribute("Ultra ATA CRC Error Rate"),
		[new SmartIndex(200)] = new Attribute("Write error rate at preamp"),
		[new SmartIndex(201, DriveFamily.SsdSeagate, true)] = new Attribute("Soft error rate"),
		[new SmartIndex(201)] = new Attribute("Off Track Read Errors"),
		[new SmartIndex(202)] = new Attribute("DAM Read Errors"),
		[new SmartIndex(203)] = new Attribute("ECC Read Errors"),
		[new SmartIndex(204)] = new Attribute("Soft ECC Corrections"),
		[new SmartIndex(205)] = new Attribute("Thermal Aspirates"),
		[new SmartIndex(207)] = new Attribute("High Current Spin-Up"),
		[new SmartIndex(208)] = new Attribute("Spin Buzz"),
		[new SmartIndex(209)] = new Attribute("Off Line Seek Performance"),
		[new SmartIndex(210)] = new Attribute("Vibration during Write"),
		[new SmartIndex(211)] = new Attribute("Vibration during Read"),
		[new SmartIndex(212)] = new Attribute("Shock during Write"),
		[new SmartIndex(220)] = new Attribute("Disk shift"),
		[new SmartIndex(221)] = new Attribute("G-Sensor shock counter"),
		[new SmartIndex(222)] = new Attribute("Loaded hours"),
		[new SmartIndex(223)] = new Attribute("Load retry count"),
		[new SmartIndex(224)] = new Attribute("Load friction"),
		[new SmartIndex(225)] = new Attribute("Load cycle count"),
		[new SmartIndex(226)] = new Attribute("Load-in time"),
		[new SmartIndex(227)] = new Attribute("Torque amplification"),
		[new SmartIndex(229)] = new Attribute("Fly height measurement"),
		[new SmartIndex(230)] = new Attribute("GMR head amplitude"),
		[new SmartIndex(254)] = new Attribute("Free fall event"),
		[new SmartIndex(160, DriveFamily.SsdTranscend, true)] = new Attribute("Uncorrectable sectors during read/write operations"),
		[new SmartIndex(160, DriveFamily.SsdIntenso, true)] = new Attribute("Uncorrectable sectors count when read/write"),
		[new SmartIndex(160, DriveFamily.SsdSiliconPower, true)] = new Attribute("Uncorrectable sectors count when read/write"),
		[new SmartIndex(160, DriveFamily.SsdHP, true)] = new Attribute("Uncorrectable sectors count when read/write"),
		[new SmartIndex(160, DriveFamily.SsdKingston, true)] = new Attribute("Reported UECC (uncorrectable) errors"),
		[new SmartIndex(161, DriveFamily.SsdTranscend, true)] = new Attribute("Number of valid spare blocks"),
		[new SmartIndex(161, DriveFamily.SsdIntenso, true)] = new Attribute("Number of valid spare blocks"),
		[new SmartIndex(161, DriveFamily.SsdSiliconPower, true)] = new Attribute("Number of valid spare blocks"),
		[new SmartIndex(161, DriveFamily.SsdHP, true)] = new Attribute("Number of valid spare blocks"),
		[new SmartIndex(161, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(161, DriveFamily.SsdKingston, true)] = new Attribute("Available reserved space"),
		[new SmartIndex(163, DriveFamily.SsdTranscend, true)] = new Attribute("Number of initial invalid blocks"),
		[new SmartIndex(163, DriveFamily.SsdIntenso, true)] = new Attribute("Number of initial invalid blocks"),
		[new SmartIndex(163, DriveFamily.SsdSiliconPower, true)] = new Attribute("Number of initial invalid blocks"),
		[new SmartIndex(163, DriveFamily.SsdHP, true)] = new Attribute("Number of initial invalid blocks"),
		[new SmartIndex(164, DriveFamily.SsdTranscend, true)] = new Attribute("Total erase count"),
		[new SmartIndex(164, DriveFamily.SsdIntenso, true)] = new Attribute("Total erase count"),
		[new SmartIndex(164, DriveFamily.SsdApacer, true)] = new Attribute("Total erase count"),
		[new SmartIndex(164, DriveFamily.SsdSiliconPower, true)] = new Attribute("Total erase count"),
		[new SmartIndex(164, DriveFamily.SsdHP, true)] = new Attribute("Total erase count"),
		[new SmartIndex(165, DriveFamily.SsdSandisk, true)] = new Attribute("Total write/erase count"),
		[new SmartIndex(165, DriveFamily.SsdWd, true)] = new Attribute("Block erase count"),
		[new SmartIndex(165, DriveFamily.SsdTranscend, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(165, DriveFamily.SsdIntenso, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(165, DriveFamily.SsdApacer, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(165, DriveFamily.SsdHP, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(165, DriveFamily.SsdSiliconPower, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(166, null, true)] = new Attribute("Minimum erase count"),
		[new SmartIndex(166, DriveFamily.SsdSandisk, true)] = new Attribute("Minimum write/erase count"),
		[new SmartIndex(166, DriveFamily.SsdWd, true)] = new Attribute("Minimum PE cycles"),
		[new SmartIndex(167, DriveFamily.SsdSandisk, true)] = new Attribute("Minimum bad block/die"),
		[new SmartIndex(167, DriveFamily.SsdTranscend, true)] = new Attribute("Average erase count"),
		[new SmartIndex(167, DriveFamily.SsdIntenso, true)] = new Attribute("Average erase count"),
		[new SmartIndex(167, DriveFamily.SsdApacer, true)] = new Attribute("Average erase count"),
		[new SmartIndex(167, DriveFamily.SsdSiliconPower, true)] = new Attribute("Average erase count"),
		[new SmartIndex(167, DriveFamily.SsdToshiba, true)] = new Attribute("SSD protect mode"),
		[new SmartIndex(167, DriveFamily.SsdWd, true)] = new Attribute("Maximum bad blocks per die"),
		[new SmartIndex(167, DriveFamily.SsdHP, true)] = new Attribute("SSD protect mode"),
		[new SmartIndex(167, DriveFamily.SsdHP, true, "W0201A0")] = new Attribute("Average erase count"),
		[new SmartIndex(168, DriveFamily.SsdSandisk, true)] = new Attribute("Maximum erase count"),
		[new SmartIndex(168, DriveFamily.SsdHP, true, "W0201A0")] = new Attribute("Max Erase Count of Spec"),
		[new SmartIndex(168)] = new Attribute("SATA PHY error count"),
		[new SmartIndex(168, DriveFamily.SsdSiliconPower, true)] = new Attribute("Max erase count of spec"),
		[new SmartIndex(169, DriveFamily.SsdSandisk, true)] = new Attribute("Total bad block"),
		[new SmartIndex(169, DriveFamily.SsdIntenso, true)] = new Attribute("Remain life"),
		[new SmartIndex(169, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(169, DriveFamily.SsdSiliconPower, true)] = new Attribute("Remain life"),
		[new SmartIndex(169, DriveFamily.SsdToshiba, true)] = new Attribute("Total bad sectors count"),
		[new SmartIndex(169, DriveFamily.SsdWd, true)] = new Attribute("Total bad blocks"),
		[new SmartIndex(169, DriveFamily.SsdHP, true)] = new Attribute("Bad block count"),
		[new SmartIndex(169, DriveFamily.SsdHP, true, "W0201A0")] = new Attribute("Remain life"),
		[new SmartIndex(169, DriveFamily.SsdTranscend, true)] = new Attribute("Remain life"),
		[new SmartIndex(170, DriveFamily.SsdIntel, true)] = new Attribute("Available reserved space"),
		[new SmartIndex(170, DriveFamily.SsdKingston, true)] = new Attribute("Bad block count"),
		[new SmartIndex(170, DriveFamily.SsdSandisk, true)] = new Attribute("Grown bad block"),
		[new SmartIndex(170)] = new Attribute("Vendor specific"),
		[new SmartIndex(171)] = new Attribute("Vendor specific"),
		[new SmartIndex(171, null, true)] = new Attribute("Program fail count"),
		[new SmartIndex(172)] = new Attribute("Vendor specific"),
		[new SmartIndex(172, null, true)] = new Attribute("Erase fail count"),
		[new SmartIndex(172, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(173, DriveFamily.SsdSandisk, true)] = new Attribute("Average erase count"),
		[new SmartIndex(173, DriveFamily.SsdKingston, true)] = new Attribute("Erase count"),
		[new SmartIndex(173, DriveFamily.SsdCrucial, true)] = new Attribute("Average block-erase count"),
		[new SmartIndex(173, DriveFamily.SsdToshiba, true)] = new Attribute("Erase count"),
		[new SmartIndex(173)] = new Attribute("Vendor specific"),
		[new SmartIndex(174)] = new Attribute("Vendor specific"),
		[new SmartIndex(174, null, true)] = new Attribute("Unexpected power loss count"),
		[new SmartIndex(175)] = new Attribute("Vendor specific"),
		[new SmartIndex(175, null, true)] = new Attribute("Program fail count"),
		[new SmartIndex(175, DriveFamily.SsdKingston, true)] = new Attribute("Bad cluster table count"),
		[new SmartIndex(175, DriveFamily.SsdSiliconPower, true)] = new Attribute("Program fail count in worst die"),
		[new SmartIndex(176, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(176, DriveFamily.SsdSiliconPower, true)] = new Attribute("Erase fail count in worst die"),
		[new SmartIndex(176, DriveFamily.SsdIntenso, true)] = new Attribute("Erase fail count in worst die"),
		[new SmartIndex(176, DriveFamily.SsdHP, true)] = new Attribute("Erase fail count in worst die"),
		[new SmartIndex(176, DriveFamily.SsdKingston, true)] = new Attribute("Erase fail count in worst die"),
		[new SmartIndex(177)] = new Attribute("Wear leveling count"),
		[new SmartIndex(177, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(178)] = new Attribute("Used reserved block count"),
		[new SmartIndex(178, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(178, DriveFamily.SsdKingston, true)] = new Attribute("Used Reserved Block Count worst Die"),
		[new SmartIndex(178, DriveFamily.SsdHP, true, "W0201A0")] = new Attribute("Runtime invalid block count"),
		[new SmartIndex(179)] = new Attribute("Used reserved block count"),
		[new SmartIndex(180)] = new Attribute("Used reserved block count"),
		[new SmartIndex(180, DriveFamily.SsdKingston, true)] = new Attribute("Unused Reserved Block Count (SSD Total)"),
		[new SmartIndex(181)] = new Attribute("Vendor specific"),
		[new SmartIndex(181, null, true)] = new Attribute("Program fail count"),
		[new SmartIndex(182)] = new Attribute("Vendor specific"),
		[new SmartIndex(182, null, true)] = new Attribute("Erase fail count"),
		[new SmartIndex(182, DriveFamily.SsdKingston, true)] = new Attribute("Vendor unique"),
		[new SmartIndex(183, DriveFamily.SsdSamsung, true)] = new Attribute("Runtime bad count"),
		[new SmartIndex(183)] = new Attribute("Vendor specific"),
		[new SmartIndex(183, DriveFamily.SsdIntel, true)] = new Attribute("SATA downshift count"),
		[new SmartIndex(183, DriveFamily.SsdCrucial, true)] = new Attribute("SATA interface downshift"),
		[new SmartIndex(183, DriveFamily.SeagateSt3)] = new Attribute("Runtime bad block"),
		[new SmartIndex(183, DriveFamily.SeagatePost2010)] = new Attribute("Runtime bad block"),
		[new SmartIndex(184, DriveFamily.SsdKingston, true)] = new Attribute("Reported I/O error count"),
		[new SmartIndex(184, DriveFamily.SsdIntel, true)] = new Attribute("End-to-End error detection count"),
		[new SmartIndex(185)] = new Attribute("Vendor specific"),
		[new SmartIndex(186)] = new Attribute("Vendor specific"),
		[new SmartIndex(196, DriveFamily.SsdSiliconPower, true)] = new Attribute("Reallocation event count"),
		[new SmartIndex(197, DriveFamily.SsdSiliconPower, true)] = new Attribute("Current pending sector count"),
		[new SmartIndex(206)] = new Attribute("Flying height"),
		[new SmartIndex(212, DriveFamily.SsdSandisk, true)] = new Attribute("SATA PHY error count"),
		[new SmartIndex(218, DriveFamily.SsdKingston, true)] = new Attribute("CRC error count"),
		[new SmartIndex(218, DriveFamily.SsdAddLink, true)] = new Attribute("Number of CRC Error"),
		[new SmartIndex(228)] = new Attribute("Timed workload timer"),
		[new SmartIndex(231, null, true)] = new Attribute("SSD life left"),
		[new SmartIndex(231)] = new Attribute("HDD temperature"),
		[new SmartIndex(232)] = new Attribute("Available reserved space"),
		[new SmartIndex(233)] = new Attribute("Media wearout indicator"),
		[new SmartIndex(233, DriveFamily.SsdKingston, true)] = new Attribute("Lifetime writes to flash"),
		[new SmartIndex(234)] = new Attribute("Vendor specific"),
		[new SmartIndex(234, DriveFamily.SsdSandisk, true)] = new Attribute("SATA PHY error count"),
		[new SmartIndex(234, DriveFamily.SsdIntel, true)] = new Attribute("Thermal throttle status"),
		[new SmartIndex(234, DriveFamily.SsdSamsung, true)] = new Attribute("SATA PHY error count"),
		[new SmartIndex(234, DriveFamily.SsdSeagate, true)] = new Attribute("Lifetime writes to flash in GiB"),
		[new SmartIndex(235)] = new Attribute("Vendor specific"),
		[new SmartIndex(235, DriveFamily.SsdSamsung, true)] = new Attribute("Power recovery count"),
		[new SmartIndex(235, DriveFamily.SsdKingston, true)] = new Attribute("Power fail backup health"),
		[new SmartIndex(240)] = new Attribute("Head flying hours", RawFormat.Msec24Hour32),
		[new SmartIndex(241)] = new Attribute("Total LBAs written"),
		[new SmartIndex(241, DriveFamily.SsdSeagate, true)] = new Attribute("Lifetime writes from host in GiB"),
		[new SmartIndex(242)] = new Attribute("Total LBAs read"),
		[new SmartIndex(241, DriveFamily.SsdKingston, true)] = new Attribute("Host write"),
		[new SmartIndex(242, DriveFamily.SsdKingston, true)] = new Attribute("Host read"),
		[new SmartIndex(242, DriveFamily.SsdSeagate, true)] = new Attribute("Lifetime reads from host in GiB"),
		[new SmartIndex(243)] = new Attribute("Vendor specific"),
		[new SmartIndex(243, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(244, DriveFamily.SsdKingston, true)] = new Attribute("Avg erase count"),
		[new SmartIndex(244, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(244, DriveFamily.SsdSandisk, true)] = new Attribute("Temperature throttle status"),
		[new SmartIndex(244, DriveFamily.SsdWd, true)] = new Attribute("Temperature throttle status"),
		[new SmartIndex(245, DriveFamily.SsdKingston, true)] = new Attribute("Max erase count"),
		[new SmartIndex(245, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(245, DriveFamily.SsdSiliconPower, true)] = new Attribute("Flash write sector count"),
		[new SmartIndex(245, DriveFamily.SsdIntenso, true)] = new Attribute("Flash write sector count"),
		[new SmartIndex(245, DriveFamily.SsdHP, true)] = new Attribute("Bit error count"),
		[new SmartIndex(245, DriveFamily.SsdHP, true, "W0201A0")] = new Attribute("Flash write sector count"),
		[new SmartIndex(245, DriveFamily.SsdTranscend, true)] = new Attribute("Flash write sector count"),
		[new SmartIndex(246, DriveFamily.SsdCrucial, true)] = new Attribute("Cumulative host sectors written"),
		[new SmartIndex(246, DriveFamily.SsdKingston, true)] = new Attribute("Total erase count"),
		[new SmartIndex(246, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(247, DriveFamily.SsdCrucial, true)] = new Attribute("Host program NAND pages count"),
		[new SmartIndex(248, DriveFamily.SsdCrucial, true)] = new Attribute("FTL program NAND pages count"),
		[new SmartIndex(248, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(249, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(249, DriveFamily.SsdCrucial, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(250)] = new Attribute("Vendor specific"),
		[new SmartIndex(250, DriveFamily.SsdCrucial, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(250, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(250, DriveFamily.SsdSeagate, true)] = new Attribute("Lifetime NAND read retries"),
		[new SmartIndex(251, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(252, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(253, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
		[new SmartIndex(254, DriveFamily.SsdApacer, true)] = new Attribute("Vendor specific"),
	};
	/// <summary>
	/// Returns the entry for the most specific key that exists, or null when even the generic key
	/// is absent. Keys run from narrowest to broadest, so adding a broader entry never hides a
	/// narrower one. A narrower entry always shadows a broader one for the same ID.
	/// </summary>
	private Attribute GetSmartAttribute(int index, string firmware)
	{
		// A null family counts as non-SSD. The same flag goes into the family-level keys, so a
		// family whose IsSSD is false can only match entries written with SSD false, such as the
		// two Seagate entries for ID 183.
		bool ssd = __Family?.IsSSD ?? false;
		// The first two candidates are always tried: the family-plus-firmware key, then the same
		// key with no firmware. With a null firmware these two keys are equal, so the second probe
		// repeats the first harmlessly. With a null family the second key is already the generic
		// index-only key, which is why the broader fallbacks below are skipped in that case.
		List<SmartIndex> indices =
		[
			new SmartIndex(index, __Family, ssd, firmware),
			new SmartIndex(index, __Family, ssd),
		];
		// Family-independent fallback that keeps the SSD flag. For an SSD it is the any-SSD entry,
		// such as 166 "Minimum erase count". For a non-SSD family it equals the generic index-only
		// key, so that case ends here. Example: SsdSandisk asking for 166 stops earlier at its own
		// "Minimum write/erase count". An SSD family with no 166 entry of its own, such as
		// SsdApacer when its IsSSD is true, lands here instead.
		if (__Family != null)
			indices.Add(new SmartIndex(index, SSD: ssd));
		// Last resort for SSDs, since every earlier key carried SSD true: the plain index-only
		// entry. Example for an SsdHP SSD asking for 168 with a firmware other than W0201A0: (168,
		// SsdHP, true, fw), (168, SsdHP, true) and (168, null, true) all miss, and this key yields
		// "SATA PHY error count".
		if (ssd)
			indices.Add(new SmartIndex(index));

		// The first hit wins, so list order is the precedence rule. Example for an SsdHP SSD and
		// ID 167: firmware W0201A0 stops at the first key with "Average erase count". Any other
		// firmware stops at the second key with "SSD protect mode". Neither case reaches the
		// generic tier, which has no 167 entry anyway.
		foreach (SmartIndex i in indices)
		{
			// Each candidate costs one hashed dictionary probe on the record key. The list never
			// holds more than four keys, so a lookup never makes more than four probes.
			if (__AttributesMap.TryGetValue(i, out Attribute attribute))
				return attribute;
		}

		// No tier has the ID, for example 14, which is absent from the table. The public methods
		// turn this into a null name or a Raw48 format rather than an exception.
		return null;
	}

	/// <summary>
	/// Display name for a SMART ID on this map's family. Returns null when the ID has no entry at
	/// any tier, so callers must handle a missing name. The firmware argument matters only when an
	/// entry exists for that exact firmware string. Otherwise any value, including null, gives the
	/// same result.
	/// </summary>
	public string GetAttribute(int index, string firmware)
	{
		// The null-conditional access turns a missing entry into a null name instead of a
		// NullReferenceException.
		return GetSmartAttribute(index, firmware)?.Name;
	}

	/// <summary>
	/// Raw-value layout for a SMART ID. It resolves through the same candidate order as
	/// GetAttribute, so name and format for one call always come from the same entry. Example: ID
	/// 190 yields TempMinMax, ID 9 yields Raw24OptRaw8, and an unknown ID yields Raw48.
	/// </summary>
	public RawFormat GetFormat(int index, string firmware)
	{
		// A missing entry short-circuits to null, and the ?? operator then supplies Raw48. An
		// unknown ID therefore gets the same format as a known entry written without one, and this
		// method never fails on lookup misses.
		return GetSmartAttribute(index, firmware)?.Format ?? RawFormat.Raw48;
	}
}
