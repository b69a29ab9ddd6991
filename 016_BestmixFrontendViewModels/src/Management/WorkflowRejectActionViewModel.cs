/*
 * Handles one action in a step's ActionsAfterReject list the way the proceed variant handles
 * ActionsAfterProceed: CreateNew appends a new action numbered one past the highest sequence,
 * OpenEntity picks one by sequence, and both finish with Initialize. It borrows the proceed view
 * through UseViewFrom and keeps the base Selected property unchanged.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(WorkflowProceedActionViewModel))]
public class WorkflowRejectActionViewModel : WorkflowStepActionViewModelBase
{
    public WorkflowRejectActionViewModel(WorkflowStepEditViewModel parentViewModel) : base(parentViewModel)
    {
    }

    public override async Task CreateNew(WorkflowStepValue workflowEntity)
    {
        StepEntity = workflowEntity;
        Entity = new WorkflowStepAction();
        var actionWithHighestSequence = StepEntity.ActionsAfterReject.OrderByDescending(x => x.Sequence)
            .FirstOrDefault();
        // Example: sequences 0 and 2 give 3; an empty reject list starts at 0.
        Entity.Sequence = (actionWithHighestSequence?.Sequence ?? -1) + 1;

        StepEntity.ActionsAfterReject.Add(Entity);
        await Initialize();
    }

    public override async Task OpenEntity(WorkflowStepValue workflowEntity, int stepSequence)
    {
        StepEntity = workflowEntity;
        var action = StepEntity.ActionsAfterReject.FirstOrDefault(x => x.Sequence == stepSequence);
        Entity = action;
        await Initialize();
    }
}
