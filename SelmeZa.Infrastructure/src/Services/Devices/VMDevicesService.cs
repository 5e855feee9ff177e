using System;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Infrastructure.Services.Devices
{
    /// <summary>
    /// Сервис для работы с виртуальными дисками VMware
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class VMDevicesService
    {
        private const string VMWARE_DEVICE = "VMware";

        private readonly ILogger<VMDevicesService> __Logger;

        public VMDevicesService(ILogger<VMDevicesService> logger)
        {
            __Logger = logger;
        }


        /// <summary>
        /// Получить идентификатор диска, если это виртуальный диск VMware
        /// </summary>
        /// <param name="currentSerial">Текущий серийный номер</param>
        /// <param name="model">Модель устройства</param>
        /// <param name="pnpDeviceId">Windows PNP DeviceID</param>
        /// <param name="busType">Тип шины</param>
        /// <returns>Серийный номер, дополненный SCSI адресом для VMware VM, либо исходный серийный номер</returns>
        public string? GetSerialIfDeviceIsVirtual(string? currentSerial, string? model, string? pnpDeviceId, StorageBusType busType)
        {
            // Проверяем только виртуальные диски VMware
            if (IsVMwareVirtualDisk(model))
            {
                // Only SCSI and SATA VMware disks get the suffix. Other buses keep the serial
                // unchanged.
                if (busType == StorageBusType.Scsi || busType == StorageBusType.Sata)
                {
                    // Извлекаем SCSI/SATA адрес из PNPDeviceID
                    var scsiAddress = ExtractSCSIAddressForVM(pnpDeviceId);
                    // Appending the address gives identical virtual disks, which can report the
                    // same serial, distinct values. When the serial is null, the address alone is
                    // used.
                    if (scsiAddress != null && currentSerial != null)
                    {
                        return currentSerial + "_" + scsiAddress;
                    }
                    else if (scsiAddress != null)
                    {
                        return scsiAddress;
                    }
                    return currentSerial;
                }
            }

            return currentSerial;
        }

        /// <summary>
        /// Проверка, является ли диск виртуальным диском VMware
        /// </summary>
        private bool IsVMwareVirtualDisk(string? model)
        {
            if (string.IsNullOrEmpty(model))
            {
                return false;
            }

            // VMware диски обычно имеют модель "VMware Virtual disk"
            return model.Contains(VMWARE_DEVICE, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Извлечение SCSI адреса из PNPDeviceID
        /// </summary>
        /// <param name="pnpDeviceId">Windows PNP DeviceID</param>
        /// <returns>Последняя часть адреса после символа '&amp;' или null</returns>
        private string ExtractSCSIAddressForVM(string? pnpDeviceId)
        {
            if (string.IsNullOrEmpty(pnpDeviceId))
            {
                // The result is null despite the non-nullable return type, and callers check for
                // null.
                return null!;
            }

            try
            {
                // Пример PNPDeviceID: "SCSI\DISK&VEN_VMWARE&PROD_VIRTUAL_DISK&REV_1.0\1&2A3B4C5D&0&000000"
                // Ищем часть с адресом в формате "X&Y&Z&..."

                // Находим последнюю обратную косую черту
                int lastBackslash = pnpDeviceId.LastIndexOf('\\');
                if (lastBackslash < 0)
                {
                    return null!;
                }
                // Получаем адресную часть (после последней обратной косой черты)
                string addressPart = pnpDeviceId.Substring(lastBackslash + 1);
                // Only the text after the last '&' is kept. For "1&2A3B4C5D&0&000000" that is
                // "000000". If there is no '&', the whole tail after the backslash is returned.
                int pos = addressPart.LastIndexOf('&');
                if (pos < 0)
                {
                    return addressPart;
                }

                return addressPart.Substring(pos + 1);
            }
            catch (Exception ex)
            {
                // Any parsing failure is logged and treated as having no address, so the caller
                // falls back to the plain serial.
                __Logger.LogWarning(ex, "Failed to extract SCSI address from PNPDeviceID: {PNPDeviceId}", pnpDeviceId);
                return null!;
            }
        }
    }
}
