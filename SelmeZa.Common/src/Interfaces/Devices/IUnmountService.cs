/*
 * Unmounts a process target for a client and process type, for a fresh or a resumed run, returning
 * an UnmountResult.
 */
using SelmeZa.Common.Entities;
using SelmeZa.Domain.Entities;
using SelmeZa.Domain.Enums;

namespace SelmeZa.Common.Interfaces.Devices;

public interface IUnmountService
{
    /// <summary>
    /// selectedTargetId is optional and defaults to null.
    /// </summary>
    UnmountResult UnmountTarget(NameId targetNameId, IClient client, ProcessType processType, string selectedTargetId = null);
    UnmountResult UnmountResumedTarget(NameId targetNameId, IClient client, ProcessType processType);
}
