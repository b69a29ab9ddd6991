/*
 * Declares two settable flags: whether a project shell allows approving and whether it allows
 * unapproving.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Interfaces.Procision
{
    public interface IProductionOrderProjectShellViewModel
    {
        bool CanApprove { get; set; }

        bool CanUnapprove { get; set; }
    }
}
