using SelmeZa.Common.Entities;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Interfaces.Process;
using SelmeZa.Domain.Entities;

namespace SelmeZa.CLI.Interaction;

public interface ICLIClient : IClient
{
    /// <summary>
    /// Runs the process and shows its progress until it ends; a null process gives Failed.
    /// </summary>
    ProcessStatus WaitProcess(IProcess? process, NameId source, NameId? target);
}
