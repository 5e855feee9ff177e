/*
 * Retrieves finished processes as models, either a given count or all of them, each cancellable
 * through a token source.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Common.Models;

namespace SelmeZa.BL.Processes;

public interface IDoneProcessService
{
    Task<List<ProcessModel>> GetFinishedProcesses(int count, CancellationTokenSource cancellationTokenSource);
    Task<List<ProcessModel>> GetAllFinishedProcesses(CancellationTokenSource cancellationTokenSource);
}
