using Norrorel.Framework.Backend.Common;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Backend.ManagerInterfaces;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Backend.Managers;

/// <summary>
/// All Manager classes must derive from this class. To signal that this manager needs an instance of <see cref="IBackendServices"/> for it to function.
/// Including the constructor with <see cref="IBackendServices"/> as parameter and base() call to this constructor
/// </summary>
public abstract class ManagerBase : IManager
{
    private readonly ProgressNotifier _notifier;

    /// <summary>
    /// Backend services
    /// </summary>
    public IBackendServices BackendServices { get; private set; }

    /// <summary>
    /// Used to direct system/logging messages(progress) to the client (if any) during server calls
    /// </summary>
    public INorrorelServerContext ServerContext => BackendServices?.ServerContext;

    protected ManagerBase(IBackendServices backendServices)
    {
        BackendServices = backendServices;
        // The notifier is built from the same services given to the constructor and is created
        // once for each manager.
        _notifier = new ProgressNotifier(backendServices);
    }
    /// <summary>
    /// Passes the amount and total through to the notifier unchanged.
    /// </summary>
    protected void NotifyProgress(int amount, int total) => _notifier.NotifyProgress(amount, total);
}
