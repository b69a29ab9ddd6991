/*
 * Sets or clears the robot-feeding flag for one material in the formula, creating the material
 * info entry if none exists for that material and premix flag.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetRobotFeeding))]
    public class FormulaSetRobotFeeding : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var materialTypedId = args.TypedId;
            // A missing Bool means not fed as premix. For Int, null or 0 gives false, and any
            // other value, such as 2, gives true.
            var astFedAsPremix = args.Bool ?? false;
            var robotFeeding = (args.Int ?? 0) != 0;

            RequireCondition(materialTypedId != null, "materialTypedId cannot be empty");

            // The lookup key comes from a temporary MaterialInfo, so the same material with a
            // different premix flag is a separate entry.
            var materialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, astFedAsPremix).DomainKey);
            if (materialInfo != null)
            {
                materialInfo.RobotFeeding = robotFeeding;
            }
            else
            {
                materialInfo = new MaterialInfo(materialTypedId, astFedAsPremix)
                {
                    RobotFeeding = robotFeeding,
                };
                Entity.FormulaMaterialInfos.Add(materialInfo);
            }

            // Awaits an already completed task, so the method runs synchronously.
            await Task.FromResult(true);

            return FunctionResponse.Ok();
        }
    }
}
