using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.ATA.Security;

namespace SelmeZa.Infrastructure.Services.Devices.Erase;

/// <summary>SECURITY ERASE UNIT sınıfları, standart ve enhanced.</summary>
internal readonly record struct AtaSecuritySupport(bool Supported, bool EnhancedSupported);
