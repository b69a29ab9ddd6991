/*
 * Edit view model for LimitType objects, with all behaviour inherited from EditViewModelBase.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class LimitTypeEditViewModel : EditViewModelBase<LimitType>
    {
    }
}
