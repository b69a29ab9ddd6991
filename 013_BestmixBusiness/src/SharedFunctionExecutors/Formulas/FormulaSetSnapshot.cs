/*
 * Stores a snapshot of the formula through SnapshotHelper, using settings parsed from the JSON
 * argument. When formulating as a concentrate, a callback handed to the helper converts the
 * sub-recipe to a concentrate on the entity it receives and keeps the original collections.
 * Afterwards, the constraints are restored from those saved collections.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Snapshot;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using System; // Needed for Action, Tuple

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetSnapshot))]
    public class FormulaSetSnapshot : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var snapShotArg = args.Json.FromJson<FormulaSetSnapshotArg>();

            MaterialConstraintCollection originalMaterialConstraints = null;
            CompositionValueCollection originalComposition = null;
            CompositionRemarkValueCollection originalCompositionRemark = null;

            // The lambda writes into the three locals above. If no callback is set, or it is never
            // invoked, they stay null.
            Action<DomainObject> prepareClone = Entity.FormulateAsConcentrate ?
              (entity) =>
              {
                  var beforeCloneData = FormulaHelper.ConvertSubRecipe2Concentrate(entity as Formula, returnOriginalCollections: true);
                  originalMaterialConstraints = beforeCloneData.Item1;
                  originalComposition = beforeCloneData.Item2;
                  originalCompositionRemark = beforeCloneData.Item3;
              }
            : null;

            var snapshotHelper = new SnapshotHelper();
            snapshotHelper.SetSnapShot(Entity, prepareClone, snapShotArg);


            // Runs in every case, including when the saved collections are null.
            FormulaHelper.RestoreConstraints(Entity, originalMaterialConstraints, originalComposition, originalCompositionRemark);

            // Awaits an already completed task, so the method runs synchronously.
            await Task.FromResult(true);

            return FunctionResponse.Ok();
        }
    }
}
