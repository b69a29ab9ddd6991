/*
 * Rewrites a Ration entity in place and returns OK with no payload. Composition and remark rows,
 * material constraints, material infos, consolidated constraints, the values of internal
 * constraints, and main material infos without a formula id are all flagged as concentrate. If the
 * ration's subtype is AbsoluteRation, the total quantity is pinned to 1 and amount-based
 * constraint types are renamed to their absolute counterparts. Ingredient overlays and absolute
 * nutrient constraints are removed. Previous-solution and reference values are cleared, and the
 * loading sheet settings are reset to batch-weight defaults.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("SetValuesWhenCopyToRation")]
public class SetValuesWhenCopyToRation : BestmixSharedFunctionExecutor<Ration>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var isAbsolute = Entity.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name;
        if (isAbsolute)
        {
            // First throws InvalidOperationException if an absolute ration has no QuantityTotal
            // general constraint. Setting both minimum and maximum to 1 fixes the total quantity
            // at exactly 1.
            var generalConstraint = Entity.GeneralConstraints.First(x => x.GeneralConstraintTypeName == BestmixFormulaGeneralConstraintType.QuantityTotal.Name);
            generalConstraint.Minimum = 1;
            generalConstraint.Maximum = 1;
        }

        foreach  (var compositionValue in Entity.FormulaComposition)
        {
            compositionValue.IsConcentrate = true;
        }

        foreach (var compositionValue in Entity.FormulaCompositionRemark)
        {
            compositionValue.IsConcentrate = true;
        }

        // Only Amount constraints of an absolute ration become Absolute, and other types keep
        // their names. Every material constraint is flagged concentrate, whatever the ration type.
        foreach (var materialConstraint in Entity.FormulaMaterialConstraints)
        {
            if (isAbsolute)
            {
                if (materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
                {
                    materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name;
                }
            }

            materialConstraint.IsConcentrate = true;
        }

        foreach (var materialInfo in Entity.FormulaMaterialInfos)
        {
            materialInfo.IsConcentrate = true;
        }

        // The whole overlay collection is emptied, so no overlay survives on the ration.
        Entity.FormulaIngredientOverlays.Clear();

        // External constraints only have AmountMain renamed, and only in an absolute ration. They
        // are not flagged concentrate, so for any other ration this loop changes nothing.
        foreach (var constraint in Entity.ExternalMaterialConstraints)
        {
            if (isAbsolute)
            {
                if (constraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name)
                {
                    constraint.ConstraintTypeName = BestmixFormulaExtraMaterialConstraintType.Absolute.Name;
                }
            }
        }

        foreach (var constraint in Entity.InternalMaterialConstraints)
        {
            if (isAbsolute)
            {
                if (constraint.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name)
                {
                    constraint.ConstraintTypeName = BestmixFormulaExtraMaterialConstraintType.Absolute.Name;
                }
            }
            // The numerator and denominator values of each internal constraint are flagged
            // concentrate for every ration type. The constraint itself only has its type renamed
            // when the ration is absolute.
            foreach (var constraintValue in constraint.Constraints.NumeratorConstraints)
            {
                constraintValue.IsConcentrate = true;
            }

            foreach (var constraintValue in constraint.Constraints.DenominatorConstraints)
            {
                constraintValue.IsConcentrate = true;
            }
        }

        // Consolidated constraints follow the same pattern: AmountMain becomes Absolute only for
        // an absolute ration, and the concentrate flag is always set.
        foreach (var consolidatedMaterialConstraint in Entity.FormulaConsolidatedMaterialConstraints)
        {
            if (isAbsolute)
            {
                if (consolidatedMaterialConstraint.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name)
                {
                    consolidatedMaterialConstraint.ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name;
                }
            }
            consolidatedMaterialConstraint.IsConcentrate = true;
        }

        // Removal runs before the renaming loop below, so only constraints that were already
        // absolute are dropped, while OnProduct ones renamed afterwards stay. ToList materializes
        // the matches first so that the collection is not changed while it is being enumerated.
        var nutrientConstraintsToRemove = Entity.NutrientConstraints.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name).ToList();
        Entity.NutrientConstraints.RemoveRange(nutrientConstraintsToRemove);

        foreach (var nutrientConstraint in Entity.NutrientConstraints)
        {
            if (isAbsolute)
            {
                if (nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
                {
                    nutrientConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name;
                }
            }
        }

        // Main material infos that already have a formula id are skipped and keep their current
        // concentrate flag.
        foreach (var mainMaterialInfo in Entity.MainMaterialInfos.Where(x=>x.FormulaId==null))
        {
            mainMaterialInfo.IsConcentrate = true;
        }

        // Previous-solution amounts on composition rows and previous-solution values on analysis
        // rows are cleared through the selected JSON-backed properties.
        Entity.FormulaComposition.ClearJsonFields(x => x.PreviousSolutionAmountAbsolute,
                                                       x => x.PreviousSolutionAmountAbsoluteMain,
                                                       x => x.PreviousSolutionAmountAbsoluteDMMain,
                                                       x => x.PreviousSolutionAmountAbsoluteRefMain,
                                                       x => x.PreviousSolutionAmountPercentage,
                                                       x => x.PreviousSolutionAmountPercentageDM,
                                                       x => x.PreviousSolutionAmountPercentageRef);
        Entity.FormulaAnalysis.ClearJsonFields(x => x.PreviousSolutionValueOnDryMatter,
                                               x => x.PreviousSolutionValueOnReferenceNutrient,
                                               x => x.PreviousSolutionValueOnVolume,
                                               x => x.PreviousSolutionValueOnProduct,
                                               x => x.PreviousSolutionValueInConcentrate,
                                               x => x.PreviousSolutionValueAbsolute);
        // The on-top reference values and prices are replaced with new empty instances rather than
        // cleared field by field.
        Entity.FormulaReferenceValuesOnTop = new();
        Entity.ReferencePricesOnTop = new();

        // Reference amounts, ingoing weights and percent concentrate on composition rows are
        // cleared, along with the reference and reference-supply values on analysis rows. No
        // reference or previous-solution figure from before the rewrite remains in these
        // collections.
        Entity.FormulaComposition.ClearJsonFields(x => x.ReferenceAmountAbsoluteMain,
                                                  x => x.ReferenceAmountAbsoluteDMMain,
                                                  x => x.ReferenceAmountAbsoluteRefMain,
                                                  x => x.ReferenceAmountPercentage,
                                                  x => x.ReferenceAmountPercentageDM,
                                                  x => x.ReferenceAmountPercentageRef,
                                                  x => x.ReferenceIngoingWeightSubRecipe,
                                                  x => x.ReferenceIngoingWeightConcentrate,
                                                  x => x.ReferencePercentConcentrate);
        Entity.FormulaAnalysis.ClearJsonFields(x => x.ReferenceValueOnDryMatter,
                                               x => x.ReferenceValueOnReferenceNutrient,
                                               x => x.ReferenceValueOnVolume,
                                               x => x.ReferenceValueOnProduct,
                                               x => x.ReferenceValueInConcentrate,
                                               x => x.ReferenceValueAbsolute,
                                               x => x.ReferenceSupplyValueOnDryMatter,
                                               x => x.ReferenceSupplyValueOnReferenceNutrient,
                                               x => x.ReferenceSupplyValueOnVolume,
                                               x => x.ReferenceSupplyValueOnProduct,
                                               x => x.ReferenceSupplyValueInConcentrate,
                                               x => x.ReferenceSupplyValueAbsolute);

        // The composition basis is set to batch weight, with refusal 0 and amount fed 1.0. The
        // animal-count and batch-weight values and their from, till and step ranges are all set to
        // null, and every print option is switched off.
        Entity.LoadingSheetCompositionByName = BestmixLoadingSheetCompositionBy.BatchWeight.Name;
        Entity.LoadingSheetRefusal = 0;
        Entity.LoadingSheetAmountFed = 1.0;
        Entity.LoadingSheetNumberOfAnimals = null;
        Entity.LoadingSheetNumberOfAnimalsFrom = null;
        Entity.LoadingSheetNumberOfAnimalsTill = null;
        Entity.LoadingSheetNumberOfAnimalsStep = null;
        Entity.LoadingSheetBatchWeight = null;
        Entity.LoadingSheetBatchWeightFrom = null;
        Entity.LoadingSheetBatchWeightTill = null;
        Entity.LoadingSheetBatchWeightStep = null;
        Entity.LoadingSheetPrintAmounts = false;
        Entity.LoadingSheetPrintAccumulatedAmounts = false;
        Entity.LoadingSheetPrintTotals = false;

        // The per-material loading sheet dry matter range, step, print and rounding settings are
        // cleared as well, in line with the reset above.
        Entity.FormulaMaterialInfos.ClearJsonFields(x => x.LoadingSheetDryMatterRange,
                                                    x => x.LoadingSheetDryMatterStep,
                                                    x => x.LoadingSheetPrint,
                                                    x => x.LoadingSheetRoundingFactor);

        // Nothing here is awaited, so an already completed OK task is returned.
        return FunctionResponse.OkTask();
    }
}
