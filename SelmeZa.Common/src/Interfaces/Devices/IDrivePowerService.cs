/*
 * Asks a drive to spin up and returns a task with a success flag.
 */
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IDrivePowerService
{
    Task<bool> SpinUp(DeviceInfo device);
}
