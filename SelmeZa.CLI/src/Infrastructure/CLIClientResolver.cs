/*
 * Implements IClientResolver by returning ClientType.CLI unconditionally, which identifies the
 * running client as the command-line one.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.CLI.Interaction;
using SelmeZa.Domain.Entities;

namespace SelmeZa.CLI.Infrastructure
{
    public class CLIClientResolver : IClientResolver
    {
        public ClientType GetClientType()
        {
            return ClientType.CLI;
        }
    }
}
