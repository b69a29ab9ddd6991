/*
 * Edits a dosing place through the generic edit base, adding only a parameterless constructor.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management.SiteManagement;

public class DosingPlaceEditViewModel : EditViewModelBase<DosingPlace>
{
    public DosingPlaceEditViewModel()
    {
    }
}
