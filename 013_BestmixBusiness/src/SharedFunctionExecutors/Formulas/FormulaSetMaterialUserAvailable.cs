/*
 * Two shared function executors update the user availability of materials through FormulaHelper.
 * One applies a single boolean from the argument to the whole entity. The other reads a JSON list
 * and, for each entry, resolves the target formula and passes that formula's site to a
 * per-material update.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetMaterialsUserAvailable", false)]
    public class FormulaSetMaterialsUserAvailable : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // This stops before any update when no boolean was supplied, so Value below is never
            // read from an empty nullable.
            RequireCondition(args.Bool.HasValue,
                $"{args.Bool} must have a value for user availability status update!");

            FormulaHelper helper = new (BusinessServices);
            await helper.SetUserAvailableForAll(Entity, args.Bool.Value);

            return FunctionResponse.Ok();
        }
    }

    [ExecutesSharedFunction("FormulaSetMaterialUserAvailable", false)]
    public class FormulaSetMaterialUserAvailable : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Entries are processed in list order, and each update is awaited before the next one
            // starts.
            List<FormulaSetMaterialUserAvailableArg> argObjects = args.Json.FromJson<List<FormulaSetMaterialUserAvailableArg>>()!;
            FormulaHelper helper = new (BusinessServices);
            foreach (var argObject in argObjects)
            {
                Formula? formula = Entity.GetSelfOrSubFormula(argObject.FormulaTypedId);
                RequireCondition(formula != null, $"Formula with typed id {argObject.FormulaTypedId} was not found!");
                // The site comes from the resolved formula, which may be a sub-formula rather than
                // the entity. An unknown id stops processing, but updates for earlier entries have
                // already been applied.
                var siteId = formula!.SiteId;
                await helper.SetUserAvailableForMaterial(Entity, siteId, argObject.MaterialTypedId,
                    argObject.IsConcentrate, argObject.UserAvailable);
            }

            return FunctionResponse.Ok();
        }
    }
}
