using SelmeZa.BL.Settings;
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL;

/// <summary>
/// What a new process is built from: who answers its questions, its kind and its settings.
/// </summary>
public class ProcessFactoryParams<T> where T : IBaseSettings
{
    public IClient Client { get; init; }

    public ProcessType ProcessType { get; init; }

    public T ProcessSettings { get; init; }
}
