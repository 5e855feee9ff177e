/*
 * Reports the running client's type, always returning ClientType.UI.
 */
using SelmeZa.Common.Interfaces;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Services;

public class UIClientResolver : IClientResolver
{
    public ClientType GetClientType()
    {
        return ClientType.UI;
    }
}
