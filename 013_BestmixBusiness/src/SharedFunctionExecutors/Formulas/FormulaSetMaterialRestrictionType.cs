/*
 * Changes the constraint type of one material in the formula held by Entity and in each formula
 * returned as related to it, then rescales the stored bounds to fit the new type. Execute reads
 * the argument JSON and picks the parent formula to start from. It then asks a related-formulas
 * helper which formulas to visit. For each one it finds or creates the material constraint, checks
 * the new type against reference-nutrient and enzyme rules, and may redirect a sub-formula change
 * to an entry in Entity.MainMaterialConstraints. It then converts between stored and visual bounds
 * by a computed factor, and finally refreshes ration feeding rates and marks the optimization
 * invalid.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using System.Text.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetMaterialRestrictionType", false)]
public class FormulaSetMaterialRestrictionType
    : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(
        Norrorel.Framework.Core.FunctionArgument args)
    {
        // The composition unit converter is built once and reused by every pass of the loop and by
        // the ration feeding-rate update at the end.
        var unitConverterComposition 
            = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices); 
        var input = args.Json.FromJson<FormulaSetMaterialRestrictionTypeArg>();
 
        var mainParentFormulaTypedId = input.FormulaMaterialArg.MaterialParentFormulaTypedId;
        var materialTypedId = input.FormulaMaterialArg.MaterialTypedId;
 
        var isConcentrate = input.FormulaMaterialArg.IsConcentrate;
        var constraintTypeName = input.ConstraintTypeName;
 
        var formulaHelper = new FormulaHelper(BusinessServices);

        // When a concentrate is targeted and the given parent is the top formula itself, work
        // starts from the first included sub-formula flagged as concentrate. If there is none, the
        // original parent id is kept.
        if (isConcentrate && mainParentFormulaTypedId == Entity.GetTypedId())
        {
            mainParentFormulaTypedId = Entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate)?.GetTypedId()
                                       ?? mainParentFormulaTypedId;
        }

        var relatedFormulasHelper 
            = CreateRelatedFormulasHelper.Create(BusinessServices);
        var relatedFormulas = relatedFormulasHelper
            .DetermineRelatedFormulas(Entity, mainParentFormulaTypedId, isConcentrate);
 
        // For an ingredient, relatedMaterials stays null and the same material id is looked up in
        // every formula. Otherwise the related ids of the material are computed so that each pass
        // can find the matching copy.
        var relatedMaterials
            = materialTypedId.IsIngredient() ? null
                : relatedFormulasHelper
                    .DetermineRelatedFormulas(Entity, materialTypedId, isConcentrate);
 
        foreach (var relatedFormula in relatedFormulas)
        {
            // Item1 is used as a formula typed id. mainParentFormulaTypedId and isConcentrate are
            // overwritten on each pass, so after the first pass they no longer hold the input
            // values.
            mainParentFormulaTypedId = relatedFormula.Item1;
            var formula = Entity.GetSelfOrSubFormula(mainParentFormulaTypedId);
            isConcentrate = relatedFormula.IsConcentrate;

            // Set the right materialTypedId.
            var materialTypedIdToFind = materialTypedId;
            if (relatedMaterials != null)
            {
                // The join yields the first related material id that already has a constraint in
                // this formula. If nothing matches, the original id is used, and a constraint may
                // then be created for it below.
                materialTypedIdToFind
                    = formula.MaterialConstraints
                        .Join(relatedMaterials,
                            x => x.MaterialTypedId,
                            x => x.Item1,
                            (_, y) => y.Item1)
                        .FirstOrDefault() ?? materialTypedId;
            }
 
            // AmountRefRecipe needs a valid reference nutrient and value on the current formula,
            // while AbsoluteRef and AmountRef need them on the top formula. A throw here ends the
            // whole call, and changes made to Entity in earlier passes are not undone here.
            if (formula.HasInvalidReferenceNutrientAndValue
                && constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
            {
                throw new
                    Exception($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
            }

            if (Entity.HasInvalidReferenceNutrientAndValue
                && (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name
                    || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name))
            {
                throw new
                    Exception($"Not allowed to set constraint '{constraintTypeName}' if there is no valid reference nutrient & value");
            }

            var materialConstraint = formula.MaterialConstraints.Find(materialTypedIdToFind, isConcentrate);
            if (materialConstraint == null)
            {
                // A missing constraint is created with a default type: Amount on the top formula
                // or for a concentrate, AmountRecipe in a sub-formula. It is marked as used, and
                // the requested type is applied further down.
                materialConstraint
                    = new MaterialConstraint(materialTypedIdToFind, isConcentrate)
                    {
                        ConstraintTypeName = (isConcentrate || ReferenceEquals(formula, Entity)
                            ? BestmixFormulaMaterialConstraintType.Amount
                            : BestmixFormulaMaterialConstraintType.AmountRecipe).Name,
                        Use = true,
                    };
 
                formula.MaterialConstraints.Add(materialConstraint);
            }
 
            // A non-phytase enzyme may only take that same default type, and a phytase enzyme may
            // only take Amount. Any other requested type aborts the call.
            if (materialConstraint.IsEnzyme)
            {
                if (!materialConstraint.IsPhytase
                    && constraintTypeName
                    != (isConcentrate || ReferenceEquals(formula, Entity)
                        ? BestmixFormulaMaterialConstraintType.Amount
                        : BestmixFormulaMaterialConstraintType.AmountRecipe).Name)
                {
                    throw new
                        Exception("Not allowed to set constraint type different from AmountRecipe when material is a non-phytase enzyme");
                }
 
                if (materialConstraint.IsPhytase
                    && constraintTypeName != BestmixFormulaMaterialConstraintType.Amount.Name)
                {
                    throw new Exception("Not allowed to set constraint type different from Amount when material is a phytase enzyme");
                }
            }
 
            var formulaCalculateCompositionAmountsHelper
                = new FormulaCalculateCompositionAmountsHelper(
                    BusinessServices, formulaHelper);
            var convertFromReferenceValue
                = await formulaCalculateCompositionAmountsHelper
                    .ConvertReferenceValueFromBase(Entity);
 
            // By default the type and bounds are written to the formula's own constraint. The
            // block below may switch the target to a main constraint.
            IHasMaterialConstraint materialConstraintToSet = materialConstraint;

            var main = false;
            // For a sub-formula, main entries are keyed by the material's type name, id and
            // concentrate flag plus the owning formula's type name and id. A non-main type removes
            // an existing entry and sets main. A main type finds or creates the entry and makes it
            // the target.
            if (!FormulaHelper.IsMainFormula(Entity, formula))
            {
                var domainKey = new MainMaterialConstraint(
                    materialConstraint.MaterialTypeName,
                    materialConstraint.Id,
                    materialConstraint.IsConcentrate,
                    formula.MaterialTypeName, formula.Id).DomainKey;
                var mainMaterialConstraint = Entity.MainMaterialConstraints
                    .FirstOrDefault(x => x.DomainKey == domainKey);
                if (!BestmixFormulaMaterialConstraintType.GetByName(constraintTypeName).IsMainConstraint())
                {
                    if (mainMaterialConstraint != null)
                    {
                        Entity.MainMaterialConstraints.Remove(mainMaterialConstraint);
                        main = true;
                    }
                }
                else
                {
                    if (mainMaterialConstraint == null)
                    {
                        mainMaterialConstraint
                            = new MainMaterialConstraint(materialConstraint.MaterialTypeName,
                                materialConstraint.Id,
                                materialConstraint.IsConcentrate,
                                formula.MaterialTypeName, formula.Id);
                        Entity.MainMaterialConstraints.Add(mainMaterialConstraint);
                    }
                    materialConstraintToSet = mainMaterialConstraint;
                }
            }

            // The composition row, if present, gets the same type name so that it stays in step
            // with the constraint.
            materialConstraintToSet.ConstraintTypeName = constraintTypeName;

            var compositionValue
                = formula.Composition.Find(materialTypedIdToFind,
                    isConcentrate);
            if (compositionValue != null)
            {
                compositionValue!.ConstraintTypeName = constraintTypeName;
            }

            // The factor follows the target's new constraint type. ApplyFactor100 may adjust it,
            // and a null result falls back to 1.0, which leaves the values unscaled.
            var constraintFactor
                = formulaCalculateCompositionAmountsHelper
                    .MaterialConstraintFactor(Entity,
                        formula,
                        materialConstraintToSet.ConstraintType,
                        convertFromReferenceValue, unitConverterComposition);

            constraintFactor = formulaHelper.ApplyFactor100(Entity, Entity,
                    constraintFactor, materialConstraintToSet.ConstraintType.IsAbsOrDmConstraint()) 
                ?? 1.0;

            // A zero factor skips all rescaling, which also keeps the divisions below from
            // dividing by zero.
            if (constraintFactor != 0)
            {
                // When a main entry was just removed, the visual values are rebuilt from the
                // stored bounds: Minimum 2 with factor 50 gives VisualMinimum 100. Otherwise the
                // visual values are kept and the stored bounds are derived from them:
                // VisualMaximum 100 with factor 50 gives Maximum 2 on the target.
                if (main)
                {
                    materialConstraint.VisualMinimum
                        = materialConstraint.Minimum * constraintFactor;
                    materialConstraint.VisualMaximum
                        = materialConstraint.Maximum * constraintFactor;
                    materialConstraint.VisualLowerLimit
                        = materialConstraint.LowerLimit * constraintFactor;
                    materialConstraint.VisualUpperLimit
                        = materialConstraint.UpperLimit * constraintFactor;
                    materialConstraint.VisualRootMinimum
                        = materialConstraint.RootMinimum * constraintFactor;
                    materialConstraint.VisualRootMaximum
                        = materialConstraint.RootMaximum * constraintFactor;
                }
                else
                {
                    materialConstraintToSet.Minimum
                        = materialConstraint.VisualMinimum / constraintFactor;
                    materialConstraintToSet.Maximum
                        = materialConstraint.VisualMaximum / constraintFactor;
                    materialConstraintToSet.LowerLimit
                        = materialConstraint.VisualLowerLimit / constraintFactor;
                    materialConstraintToSet.UpperLimit
                        = materialConstraint.VisualUpperLimit / constraintFactor;
                    materialConstraintToSet.RootMinimum
                        = materialConstraint.VisualRootMinimum / constraintFactor;
                    materialConstraintToSet.RootMaximum
                        = materialConstraint.VisualRootMaximum / constraintFactor;
                }
            }
 
            // The setting is read again on each pass. The sub-formula is flagged as changed unless
            // the target is a main constraint and the setting is off.
            var saveMainConstraintsWithSubrecipe
                    = new ApplicationSettings(BusinessServices.Context)
                        .SaveMainConstraintsWithSubrecipe;
            if (materialConstraintToSet is not MainMaterialConstraint
                || saveMainConstraintsWithSubrecipe)
            {
                Entity.SetChangedSubFormula(formula.GetTypedId());
            }
        }

        // Runs once after all passes, only when Entity is a Ration. It recomputes the feeding
        // rates of the included recipes with the same converter, and then the optimization is
        // marked invalid.
        if (Entity is Ration ration)
        {
            RecipeFeedingRateHelper.UpdateFeedingRateOfIncludedRecipes(ration, unitConverterComposition);
        }

        formulaHelper.SetOptimizationInvalid(Entity);
 
        return Norrorel.Framework.Core.FunctionResponse.Ok();
    }
}
