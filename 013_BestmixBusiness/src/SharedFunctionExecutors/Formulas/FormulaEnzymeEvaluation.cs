/*
 * Compares the optimized price of the formula with and without one enzyme ingredient. The
 * arguments give the enzyme's typed id, a concentrate flag, and the formula id with its domain
 * type name. The enzyme is looked up in the used formula's material constraints, with a fallback
 * to the first concentrate sub-recipe, and the request is refused when composition states forbid
 * optimizing. On a clone of Entity the code optimizes once, changes the enzyme's Use value through
 * FormulaSetMaterialValue, and optimizes again. Both prices are returned together with whether any
 * step asked for evaluation equations to be rerun.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using System.Linq;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaEnzymeEvaluation", false)]
    public class FormulaEnzymeEvaluation : BestmixSharedFunctionExecutor<Formula>
    {
        public override async System.Threading.Tasks.Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var materialTypedId = args.TypedId;
            // A missing flag counts as not concentrate.
            var isConcentrate = args.Bool ?? false;
            var formulaId = args.Int;
            var domainTypeName = args.String;

            RequireCondition(formulaId.HasValue, "Must provide formula Id");

            // The formula id and type name together pick either Entity itself or one of its
            // includes.
            var usedFormula = Entity.GetSelfOrInclude(NorrorelTypedId.Create(domainTypeName, formulaId));

            RequireCondition(usedFormula != null, "Must provide a used formula");
            RequireCondition(materialTypedId?.IsIngredient() == true, "Must provide an enzyme");

            var enzyme = usedFormula.MaterialConstraints.Find(materialTypedId, isConcentrate);
            // The concentrate fallback looks only at the first included sub-recipe marked as
            // concentrate.
            if (enzyme == null && isConcentrate)
            {
                enzyme = Entity.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate)?.MaterialConstraints?.Find(materialTypedId, isConcentrate);
            }
            RequireCondition(enzyme != null, "Must provide an enzyme in the material constraints");
            RequireCondition(enzyme.IsEnzyme, "Must provide an enzyme");

            // A null composition state counts as free. Manual gets its own message, and every
            // other non-free state gets the fixed-state message.
            if (Entity.CompositionStateName != null && Entity.CompositionStateName != BestmixFormulaCompositionState.Free.Name)
            {
                return FunctionResponse.Fail(Entity.CompositionStateName == BestmixFormulaCompositionState.Manual.Name
                    ? Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeForManualNotAllowed
                    : Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeForFixedNotAllowed,
                    null, null);
            }

            // The request is also refused if any included sub-formula that is not the main formula
            // and not percentual has a set inclusion state other than free.
            if (Entity.IncludedSubFormulas.Any(x => !FormulaHelper.IsMainFormula(Entity, x) && !x.IsPercentual
                && x.CompositionStateIncName != null && x.CompositionStateIncName != BestmixFormulaCompositionState.Free.Name))
            {
                return FunctionResponse.Fail(Domain.TranslateTokens.BestmixToken.ErrMsg_OptimizeFixedOrManualIncludedSubRecipesWithFreeIncludedSubRecipesNotAllowed, null, null);
            }

            // Both optimizations and the material change run on this clone, so Entity is only
            // read.
            var clonedFormula = NorrorelCloner.Clone(Entity);
            var formulaHelper = new FormulaHelper(BusinessServices);

            //optimize with current value
            var response = await ExecuteSharedFunction(SharedFunction.FormulaOptimize, clonedFormula,
                new FormulaOptimizeArg(SubOptimal.Quadratic, false, false, false, true, true, null, null, false, false, false, true, true));
            var optimizeResult = response.Result.Json.FromJson<FormulaOptimizeResult>();
            // Each later step ORs its flag into this value, so one true result is enough for the
            // returned flag to be true.
            var runEvaluationEquation = optimizeResult.RunEvaluationEquation;

            // The price stays null unless the optimization was optimal. Absolute compositions use
            // the total price, and the rest use the price on product.
            double? priceWithEnzyme = clonedFormula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Optimal.Name ? (clonedFormula.HasAbsoluteComposition ? clonedFormula.VisualTotalPrice : clonedFormula.VisualTotalPriceOnProduct) : (double?)null;
            priceWithEnzyme = formulaHelper.ApplyFactor100(clonedFormula, clonedFormula, priceWithEnzyme, clonedFormula.HasAbsoluteComposition || !clonedFormula.IsPercentual);

            // disable
            response = await ExecuteSharedFunction(SharedFunction.FormulaSetMaterialValue, clonedFormula,
                    new FormulaSetMaterialValueArg(new FormulaMaterialArg(NorrorelTypedId.Create(domainTypeName, formulaId), materialTypedId, isConcentrate),
                    nameof(Bestmix.Domain.Blobs.MaterialConstraint.Use), false, false, false));
            // The preceding call targets the enzyme's Use field on the clone, so the next
            // optimization runs with that enzyme changed.
            var setMaterialValueResult = response.Result.Json.FromJson<ExecutedFormulaFunctionResult>();
            runEvaluationEquation |= setMaterialValueResult.RunEvaluationEquation;

            // The second optimization uses the same arguments as the first, so the prices differ
            // only through the enzyme change.
            response = await ExecuteSharedFunction(SharedFunction.FormulaOptimize, clonedFormula,
                new FormulaOptimizeArg(SubOptimal.Quadratic, false, false, false, true, true, null, null, false, false, false, true, true));
            optimizeResult = response.Result.Json.FromJson<FormulaOptimizeResult>();
            runEvaluationEquation |= optimizeResult.RunEvaluationEquation;

            // Same price rule as the first run, applied to the result without the enzyme.
            double? priceWithoutEnzyme = clonedFormula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Optimal.Name ? (clonedFormula.HasAbsoluteComposition ? clonedFormula.VisualTotalPrice : clonedFormula.VisualTotalPriceOnProduct) : (double?)null;
            priceWithoutEnzyme = formulaHelper.ApplyFactor100(clonedFormula, clonedFormula, priceWithoutEnzyme, clonedFormula.HasAbsoluteComposition || !clonedFormula.IsPercentual);

            // Either price may be null when its optimization was not optimal.
            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(new FormulaEnzymeEvaluationResult(priceWithEnzyme, priceWithoutEnzyme, runEvaluationEquation)));
        }
    }
}
