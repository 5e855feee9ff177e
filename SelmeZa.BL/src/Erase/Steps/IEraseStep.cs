using System.Threading;
using System.Threading.Tasks;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.Erase.Steps;

// One phase of an erase process.
public interface IEraseStep
{
    long SizeInBytes { get; }

    /// <summary>
    /// Tells write passes apart from the other phases of the erase.
    /// </summary>
    bool IsWritePass { get; }

    /// <summary>
    /// Returns the process status that the phase ended in.
    /// </summary>
    Task<ProcessStatus> Execute(EraseStepContext context, CancellationToken token);
}
