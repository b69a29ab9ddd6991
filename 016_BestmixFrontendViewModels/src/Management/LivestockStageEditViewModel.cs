/*
 * Edit view model for LivestockStage; its parameterless constructor only calls the base
 * constructor.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class LivestockStageEditViewModel : EditViewModelBase<LivestockStage>
    {
        public LivestockStageEditViewModel() : base()
        {
        }
    }
}
