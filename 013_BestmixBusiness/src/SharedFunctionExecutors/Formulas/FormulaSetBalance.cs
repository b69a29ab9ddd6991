/*
 * Turns balancing on or off for one material of a formula, creating its MaterialInfo when none
 * exists yet for that material and input state. When balancing is on, it settles which material
 * constraint type applies and falls back to the absolute type. It returns that type name together
 * with the material's visual amount from the composition. For a concentrate formula with input
 * state and no concentrate recipe id, the constraint and composition lookups use the included
 * concentrate sub formula instead.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Extensions;

[ExecutesSharedFunction("FormulaSetBalance")]
public class FormulaSetBalance : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        NorrorelTypedId? materialTypedId = args.TypedId;
        bool stateInput = args.Bool ?? false;
        // Any non-zero integer enables balancing; null or 0 disables it.
        bool balance = (args.Int ?? 0) != 0;

        this.RequireCondition(materialTypedId != null, nameof(materialTypedId) + " cannot be empty");
        // A temporary MaterialInfo is built only to get the domain key for material plus input
        // state, which matches the key of the instance added below.
        MaterialInfo? materialInfo = this.Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(materialTypedId, stateInput).DomainKey);
        if (materialInfo is not null)
        {
            materialInfo.Balance = balance;
        }
        else
        {
            materialInfo = new MaterialInfo(materialTypedId, stateInput)
            {
                Balance = balance
            };

            this.Entity.FormulaMaterialInfos.Add(materialInfo);
        }

        Formula targetFormula = this.Entity;
        // The sub formula is used only when all three hold: concentrate formulation, input state,
        // and no ConcentrateRecipeId; if no sub formula is flagged as concentrate, the formula
        // itself stays the target.
        if (this.Entity.FormulateAsConcentrate && stateInput)
        {
            if (!this.Entity.ConcentrateRecipeId.HasValue)
            {
                var concentrateRecipe = this.Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                targetFormula = concentrateRecipe ?? this.Entity;
            }
        }

        string? materialConstraintTypeName = null;
        if (!balance)
        {
            // Switching balancing off clears both limits and leaves the constraint type null.
            materialInfo.Minimum = materialInfo.Maximum = null;
        }
        else
        {
            // Preference order: the type already stored on the MaterialInfo, then the type of the
            // matching material constraint on the target formula, then Absolute.
            materialConstraintTypeName = materialInfo.ConstraintTypeName;
            if (materialConstraintTypeName is null)
            {
                materialConstraintTypeName = targetFormula.MaterialConstraints
                    .GetByDomainKey(materialInfo.DomainKey)?.ConstraintType?.Name;
            }

            if (materialConstraintTypeName is not null)
            {
                // A type name not in the feeding-sheet list is discarded, so a stored name outside
                // that list ends up as Absolute.
                if (!BestmixFormulaMaterialConstraintType.GetFeedingSheet().Any(x => x.Name == materialConstraintTypeName))
                {
                    materialConstraintTypeName = null;
                }
            }

            materialConstraintTypeName ??= BestmixFormulaMaterialConstraintType.Absolute.Name;
        }

        materialInfo.ConstraintTypeName = materialConstraintTypeName;
        CompositionValue? compositionValue = targetFormula.Composition.GetByDomainKey(materialInfo.DomainKey);
        double? visualAmount = VisualAmountOnTypeHelper.VisualAmountOnType(materialConstraintTypeName, compositionValue);
        await Task.FromResult(true);
        // The response carries the type name and the visual amount as a pair; the type name is
        // null when balancing is off.
        return FunctionResponse.Ok().WithJsonObject((materialConstraintTypeName, visualAmount));
    }
}
