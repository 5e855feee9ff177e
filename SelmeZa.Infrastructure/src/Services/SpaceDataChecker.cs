using System;
using System.Runtime.InteropServices;

using SelmeZa.Common.Interfaces.Partitions;

namespace SelmeZa.Infrastructure.Services;

public class SpaceDataChecker : ISpaceDataChecker {

    /// <summary>
    /// Accepts either byte order of the boot signature, so a sector counts as holding data if bytes
    /// 510 to 511 are 55 AA or AA 55.
    /// </summary>
    public bool CheckHasData ( ReadOnlySpan<byte> sector ) {
        
        // Minimum 512 bytes to check MBR signature
        if ( sector.Length < 512 ) return false;
        
        // Read signature directly from memory slice - Zero allocations!
        var magic = MemoryMarshal.Read <ushort> ( sector.Slice ( 510, 2 ) );
        
        // Only valid MBR boot sectors
        const ushort mbrSignature1 = 0xAA55;

        // MemoryMarshal.Read uses the machine's byte order, so the same two bytes can read as
        // either value.
        const ushort mbrSignature2 = 0x55AA; // big endian signature

        
        if ( magic != mbrSignature1 && magic != mbrSignature2 ) return false;

        return true;
    }
}
