/*
 * Resolves the ambient context from whichever source has been initialized. It checks, in this
 * order, a process-wide client context, then the server context stored in the current HTTP
 * request's Items, then a queued-backend context held per async flow, and finally a static server
 * context for unit tests. Each Initialize method fills exactly one of these sources. Current
 * returns null until one of them is set.
 */
using System.Threading;
using Microsoft.AspNetCore.Http;

namespace Norrorel.Framework.Core;

public class NorrorelContext
{
    // Dieses Flag greift nur für QueuedBackend. ALs Merker, im QueuedBackend weiterhin den BackendServerContext verwenden.
    private static readonly AsyncLocal<INorrorelServerContext> _queuedBackendContext =
        new();
    
    internal static INorrorelContext Current
    {
        get
        {
            if (_clientContext != null) return _clientContext;
            if (_httpContextAccessor is { HttpContext: not null })
                return (INorrorelContext)_httpContextAccessor.HttpContext.Items["NorrorelServerContext"];
            if (_queuedBackendContext.Value != null) return _queuedBackendContext.Value;
            return _serverContext;
        }
    }

    public static void InitializeForFrontend(INorrorelClientContext clientContext)
    {
        _clientContext = clientContext;
    }

    public static void InitializeForNormalBackend(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public static void InitializeForQueuedBackend(INorrorelServerContext serverContext)
    {
        // AsyncLocal keeps this value within the calling async flow, so concurrent queued jobs can
        // each see their own server context.
        _queuedBackendContext.Value = serverContext;
    }

    public static void InitializeForBackendUnitTest(INorrorelServerContext serverContext)
    {
        _serverContext = serverContext;
    }

    #region Common

    private static INorrorelClientContext _clientContext;

    #endregion

    #region Backend only

    private static IHttpContextAccessor _httpContextAccessor;
    private static INorrorelServerContext _serverContext;

    #endregion
}
