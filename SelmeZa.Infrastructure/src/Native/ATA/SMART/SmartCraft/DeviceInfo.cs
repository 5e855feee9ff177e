/*
 * Holds the list of model strings that describe one device.
 */
using System.Collections.Generic;

namespace SelmeZa.Infrastructure.Native.ATA.SMART.SmartCraft;

public record DeviceInfo(List<string> Models);
