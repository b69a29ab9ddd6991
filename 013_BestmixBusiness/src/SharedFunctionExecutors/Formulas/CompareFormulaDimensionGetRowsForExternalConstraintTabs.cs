/*
 * Builds the rows of a recipe comparison tab for one external material constraint type, named by
 * the argument's String, comparing a source formula with one formula per target dimension. Each
 * formula is recalculated first, then its constraints of that type are collected, and for recipes
 * the swing limits are copied into VisualSwingMinimum and VisualSwingMaximum. Rows are produced in
 * two passes: one row per source constraint, with a value for every target dimension, then extra
 * rows for target constraints absent from the source. The shared state arrives as a pass-through
 * object, so this runs only in a client context.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(CompareFormulaDimensionGetRowsForExternalConstraintTabs))]
public class CompareFormulaDimensionGetRowsForExternalConstraintTabs : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaDimensionGetRowsForExternalConstraintTabs requires CompareRecipeSharedState");
        var sharedState = (CompareRecipeSharedState)args.PassThroughObject;

        var compareRecipeHelper = new CompareRecipeHelper(BusinessServices);
        var helper = new FormulaCalculateExternalConstraintValuesHelper(BusinessServices);

        var extMaterialType = args.String;
        // Ratio constraints use their own translated enum key; any other type uses the general
        // one.
        var translatedEnumKey = extMaterialType == BestmixExternalMaterialConstraintType.Ratio.Name ? sharedState.TranslatedRatioEnumKey : sharedState.TranslatedEnumKey;

        CompareRecipeDimensionExternalConstraintRowCollection result = [];
        List<SwingExternalMaterialConstraint> sourceSwingExternalConstraints = [];
        Dictionary<int, List<ExternalMaterialConstraint>> targetExternalConstraintCollectionByDimension = [];
        Dictionary<int, List<SwingExternalMaterialConstraint>> targetSwingExternalConstraintsByDimension = [];

        // Recalculating before the constraints are read keeps the compared values current; the
        // formula is passed as both arguments.
        await helper.Calculate(sharedState.SourceFormula, sharedState.SourceFormula);
        
        // This query is not materialized, so it is re-evaluated each time it is enumerated below.
        var sourceExtMaterialConstraints = sharedState.SourceFormula.ExternalMaterialConstraints.Where(x => x.ExternalConstraint.DomainSubTypeName == extMaterialType);
        
        sourceSwingExternalConstraints = await compareRecipeHelper.ExtractSwingExternalConstraints(sharedState.SourceFormula);

        foreach (var targetFormula in sharedState.TargetDimensionFormulas)
        {
            await helper.Calculate(targetFormula, targetFormula);

            // Swing limits are gathered only for targets that are recipes; other dimensions get no
            // entry, so their lookups below yield no swing values.
            if (targetFormula is Recipe targetRecipe)
            {
                targetSwingExternalConstraintsByDimension.Add(targetFormula.FormulaDimension.DimensionId, await compareRecipeHelper.ExtractSwingExternalConstraints(targetRecipe));
            }

            var extConstraintValuesForDimension = targetFormula.ExternalMaterialConstraints.Where(x => x.ExternalConstraint.DomainSubTypeName == extMaterialType).ToList();
            // The dictionary is keyed by dimension id, so two target formulas in the same
            // dimension make Dictionary.Add throw.
            targetExternalConstraintCollectionByDimension.Add(targetFormula.FormulaDimension.DimensionId, extConstraintValuesForDimension);
        }

        foreach (var sourceExtMaterialConstraint in sourceExtMaterialConstraints)
        {
            var dialogRow = new CompareRecipeDimensionExternalConstraintRow(sourceExtMaterialConstraint.ExternalConstraint, sharedState.TranslatedEnumKey);

            // Source swing limits are matched on the constraint definition's id; with no match,
            // both limits become null.
            sourceExtMaterialConstraint.VisualSwingMinimum = sourceSwingExternalConstraints.FirstOrDefault(x => x.ExternalConstraintId == sourceExtMaterialConstraint.ExternalConstraint.Id)?.Minimum;
            sourceExtMaterialConstraint.VisualSwingMaximum = sourceSwingExternalConstraints.FirstOrDefault(x => x.ExternalConstraintId == sourceExtMaterialConstraint.ExternalConstraint.Id)?.Maximum;
            dialogRow.SourceExternalConstraintValue.SetExternalMaterialConstraintAndValue(sourceExtMaterialConstraint, null);

            foreach (var kvp in targetExternalConstraintCollectionByDimension)
            {
                // ToDictionary throws if one dimension holds two values for the same
                // ExternalConstraint.Id.
                var targetExtConstraintValuesDictByListExtConstraintId = kvp.Value.ToDictionary(x => x.ExternalConstraint.Id);
                var targetRow = targetExtConstraintValuesDictByListExtConstraintId.GetValueForKey(sourceExtMaterialConstraint.Id);
                
                if (targetRow != null)
                {
                    targetRow.VisualSwingMinimum = targetSwingExternalConstraintsByDimension.GetValueForKey(kvp.Key)?.FirstOrDefault(x => x.ExternalConstraintId == targetRow?.Id)?.Minimum;
                    targetRow.VisualSwingMaximum = targetSwingExternalConstraintsByDimension.GetValueForKey(kvp.Key)?.FirstOrDefault(x => x.ExternalConstraintId == targetRow?.Id)?.Maximum;
                }
                
                // A value is added for every dimension even when targetRow is null, so each row
                // has one cell per dimension. The source value is passed along as the comparison
                // reference.
                dialogRow.TargetExternalConstraintValues.Add(kvp.Key, new CompareRecipeDimensionExternalConstraintValue(translatedEnumKey).SetExternalMaterialConstraintAndValue(targetRow, dialogRow.SourceExternalConstraintValue));
            }

            result.Add(dialogRow);
        }

        foreach (var targetFormula in targetExternalConstraintCollectionByDimension)
        {
            var targetFormulaExtConstraintValsByListExtConstraintId = targetFormula.Value.ToDictionary(x => x.ExternalConstraint.Id);
            // Target-only ids are the target entries' Ids minus the source entries' Ids; e.g.
            // targets 1, 2 and 3 against source 2 give 1 and 3.
            var targetConstraintIdsNotInSource = targetFormula.Value.Select(x => x.Id).Except(sourceExtMaterialConstraints.Select(x => x.Id)).ToList();
            foreach (var targetOnlyId in targetConstraintIdsNotInSource)
            {
                // A row with this Id that is already in result is reused, so a constraint that is
                // missing from the source but present in several dimensions gets one row with a
                // cell per dimension.
                var dialogRow = result.FirstOrDefault(x => x.Id == targetOnlyId);
                if (dialogRow == null)
                {
                    dialogRow = new CompareRecipeDimensionExternalConstraintRow(targetFormulaExtConstraintValsByListExtConstraintId.GetValueForKey(targetOnlyId).ExternalConstraint, translatedEnumKey);
                    dialogRow.SourceExternalConstraintValue.SetExternalMaterialConstraintAndValue(null, null);
                    result.Add(dialogRow);
                }
                var targetRecipeExtConstraint = targetFormulaExtConstraintValsByListExtConstraintId.GetValueForKey(targetOnlyId);
                // Target-only values get no source reference because the source has no matching
                // entry.
                dialogRow.TargetExternalConstraintValues.Add(targetFormula.Key, new CompareRecipeDimensionExternalConstraintValue(sharedState.TranslatedEnumKey).SetExternalMaterialConstraintAndValue(targetRecipeExtConstraint, null));
            }
        }
        
        return FunctionResponse.Ok(result);
    }
}
