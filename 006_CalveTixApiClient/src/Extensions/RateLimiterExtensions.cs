/*
 * Turns a rate limiter's refusal into TooManyRequestsException; the async path queues for one
 * permit, the sync path tries once.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using CalveTix.ApiClient.Exceptions;

namespace CalveTix.ApiClient.Extensions;

[SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
internal static class RateLimiterExtensions
{
    internal static async ValueTask ThrottleRequests(this RateLimiter rateLimiter, CancellationToken cancellationToken)
    {
        RateLimitLease lease = await rateLimiter.AcquireAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        try
        {
            // Unacquired means the queue was full; with the default 1-minute timeout it holds 17 ×
            // 60 = 1020 waiters.
            if (!lease.IsAcquired)
            {
                throw new TooManyRequestsException();
            }
        }
        finally
        {
            lease.Dispose();
        }
    }

    internal static void ThrottleRequestsSynchronously(this RateLimiter rateLimiter)
    {
        using RateLimitLease lease = rateLimiter.AttemptAcquire();
        // AttemptAcquire never queues, so once the window's permits are spent this throws
        // immediately.
        if (!lease.IsAcquired)
        {
            throw new TooManyRequestsException();
        }
    }
}
