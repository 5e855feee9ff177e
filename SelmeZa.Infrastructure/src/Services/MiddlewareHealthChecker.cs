/*
 * Tells the feedback resend loop whether the middleware endpoint answers. It reports online only
 * when the web service call returns 200, and any exception means offline.
 */
using SelmeZa.Common.Interfaces;
using System;
using System.Threading.Tasks;

namespace SelmeZa.Infrastructure.Services;

public class MiddlewareHealthChecker : IMiddlewareHealthChecker
{
    private readonly IWebService __WebService;

    public MiddlewareHealthChecker(IWebService webService)
    {
        __WebService = webService;
    }

    public async Task<bool> IsMiddlewareOnline()
    {
        try
        {
            int result = await __WebService.GetAsync<int>("http://middleware.example:5000", "/", false);
            return result == 200;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
