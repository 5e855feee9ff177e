/*
 * A drive operation with source and target data sources, a status, statistics, an optional
 * preprocessing phase and typed settings. Setup takes a client and a settings object and returns
 * an IProcess, Run returns the task of the result, and Stop and Pause control a running process. A
 * client can be swapped or detached later through SetClient and UnsetClient, and InnerTask exposes
 * the same result task for waiting.
 */
using System;
using System.Threading.Tasks;
using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces.DataSource;
using SelmeZa.Domain.Entities;

namespace SelmeZa.Common.Interfaces.Process;

public interface IProcess : IDisposable
{
    Guid Id { get; }

    ProcessType Type { get; }

    ProcessMetrics AvailableMetrics { get; }

    ProcessStatus Status { get; }

    IProcessStatistics Statistics { get; }

    IPreprocessing Preprocessing { get; }

    bool IsMainTaskRunning { get; }

    IDataSource<NameId> Target { get; }

    IDataSource<NameId> Source { get; }

    Task<ProcessResult> InnerTask { get; }

    bool IsCompleted { get; }

    /// <summary>
    /// Unix time (ms) the process started.
    /// </summary>
    long DateStart { get; }

    /// <summary>
    /// Wall-clock elapsed since <see cref="DateStart"/>.
    /// </summary>
    long TimeElapsed { get; }

    void Stop();

    void Pause();

    Task<ProcessResult> Run();

    IProcess Setup(IClient client, object processSettings);

    void SetClient(IClient client);

    void UnsetClient();

    RangeSettings RangeSettings { get; }

    /// <summary>
    /// TU is limited to reference types.
    /// </summary>
    TU GetSettings<TU>() where TU : class;
}
