/*
 * Resolves an IProcess three ways: new from factory parameters, an in-progress one by nullable id,
 * or one loaded from the database.
 */
using SelmeZa.BL;
using SelmeZa.BL.Settings;
using SelmeZa.Common.Interfaces.Process;

namespace SelmeZa.UI.Services;

public interface IResolveProcessService
{
    public IProcess ResolveNewProcess<T>(ProcessFactoryParams<T> processParams) where T : IBaseSettings;
    public IProcess ResolveInProgress(Guid? processId);
    public IProcess ResolveFromDB<T>(Guid? processId) where T : class ,IBaseSettings;
}
