using Microsoft.Identity.Client;
using System.Linq;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// Thread-safe in-memory token cache for MSAL.
/// </summary>
public class InMemoryTokenCache
{
    private readonly object _lock = new();
    private byte[] _cacheData = [];

    /// <summary>
    /// Registers this cache with an MSAL token cache.
    /// </summary>
    public void Register(ITokenCache tokenCache)
    {
        tokenCache.SetBeforeAccess(BeforeAccessNotification);
        tokenCache.SetAfterAccess(AfterAccessNotification);
    }

    /// <summary>
    /// Serializes the cache to a byte array for passing between processes.
    /// </summary>
    public byte[] Serialize()
    {
        lock (_lock)
        {
            // Returns a copy, so callers cannot change the stored bytes.
            return _cacheData.ToArray();
        }
    }

    /// <summary>
    /// Deserializes a cache from a byte array received from another process.
    /// </summary>
    public void Deserialize(byte[] data)
    {
        lock (_lock)
        {
            _cacheData = data.ToArray();
        }
    }

    private void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        lock (_lock)
        {
            if (_cacheData.Length > 0)
            {
                // Merges the stored bytes into MSAL's cache on every access. With no bytes yet,
                // MSAL's cache is left as it is.
                args.TokenCache.DeserializeMsalV3(_cacheData, shouldClearExistingCache: false);
            }
        }
    }

    private void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        // The bytes are replaced only when MSAL reports a change, so plain reads leave them alone.
        if (args.HasStateChanged)
        {
            lock (_lock)
            {
                _cacheData = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
