/*
 * Base shared wizard state: a single settable flag telling whether changes are pending.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public interface ISharedPendingChanges
    {
        bool HasPendingChanges { get; set; }
    }
}
