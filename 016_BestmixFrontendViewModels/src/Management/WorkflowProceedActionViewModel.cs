/*
 * Edits one action in a workflow step's ActionsAfterProceed list: CreateNew appends a fresh action
 * numbered after the highest existing sequence, OpenEntity picks an existing action by sequence,
 * and both finish with the base Initialize to build forms and validation.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class WorkflowProceedActionViewModel : WorkflowStepActionViewModelBase
{
    /// <summary>
    /// Only the getter is overridden, so reads return the field directly while writes still use the
    /// base setter with its notification and parent call.
    /// </summary>
    public override bool Selected => _selected;

    public WorkflowProceedActionViewModel(WorkflowStepEditViewModel parentViewModel) : base(parentViewModel)
    {
    }

    public override async Task CreateNew(WorkflowStepValue workflowEntity)
    {
        StepEntity = workflowEntity;
        Entity = new WorkflowStepAction();
        var actionWithHighestSequence = StepEntity.ActionsAfterProceed.OrderByDescending(x => x.Sequence)
            .FirstOrDefault();
        // Example: sequences 0, 1 and 4 give 5; an empty list gives -1 + 1 = 0.
        Entity.Sequence = (actionWithHighestSequence?.Sequence ?? -1) + 1;

        StepEntity.ActionsAfterProceed.Add(Entity);
        await Initialize();
    }

    public override async Task OpenEntity(WorkflowStepValue workflowEntity, int stepSequence)
    {
        StepEntity = workflowEntity;
        var action = StepEntity.ActionsAfterProceed.FirstOrDefault(x => x.Sequence == stepSequence);
        Entity = action;
        await Initialize();
    }
}
