/*
 * Decides, before each request, whether an expired session should close the app. It does nothing
 * when there is no expiration source or no expiry value, when a callback is missing, or when
 * ClosingApp is already set.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.ApiClient.Proxies;

public class NorrorelApiSessionExpirationData
{
    Func<DateTime?>? _getExpirationTime;

    internal Func<Task>? ForceExit { get; set; }
    internal Func<bool?>? ShowSessionExpiredMsgBox { get; set; }

    public bool ClosingApp { get; private set; }



    public NorrorelApiSessionExpirationData()
    {
    }

    public NorrorelApiSessionExpirationData(INorrorelClientContext clientContext)
    {
        _getExpirationTime = () => clientContext?.Session?.ExpirationTime;
    }

    public void EnsureSessionIsNotExpired()
    {
        var expirationTime = _getExpirationTime?.Invoke();

        if (!ClosingApp && expirationTime.HasValue && ShowSessionExpiredMsgBox != null && ForceExit != null)
        {
            if (expirationTime.Value.ToUniversalTime() < DateTime.UtcNow)
            {
                // Only a true answer, not false or null, sets ClosingApp, which also stops later
                // prompts, and invokes ForceExit.
                if (ShowSessionExpiredMsgBox.Invoke() == true)
                {
                    ClosingApp = true;
                    ForceExit.Invoke();
                }
            }
        }
    }
}
