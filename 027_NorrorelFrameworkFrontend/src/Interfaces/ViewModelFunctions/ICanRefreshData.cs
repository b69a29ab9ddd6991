/*
 * Async data refresh; its flags tell whether a notification triggered it and whether pending
 * changes are reported.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// refresh data
/// </summary>
public interface ICanRefreshData
{
    bool CanRefreshData { get; }
    Task RefreshData(bool triggeredByNotification = false, bool showPendingChangesMessage = true);
}
