/*
 * Builds the rows of a batch "change composition" grid over rations, pairing each material or
 * consolidated material with each ration. For each pair it finds the ration's current constraint
 * and compares its JSON snapshot with a snapshot the caller stored earlier. That comparison, plus
 * the caller's per-ration list of newly added materials, labels the row Add, Update or NoAction.
 * Each pair yields the same data in three row shapes (per ration, per material, per ration and
 * material). Both builders use GetConstraintTypesFilterValue to compute the token that limits
 * which constraint types a row may offer.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

public static class RationChangeCompositionRowBuilder {
    /// <summary>
    /// Loops materials on the outside and rations inside, so each returned list holds materials ×
    /// rations rows grouped by material: 2 materials and 3 rations give 6 rows per list. A pair
    /// with no existing constraint still gets a row, built from a read-only placeholder constraint.
    /// </summary>
    public static BatchProcessingRationChangeCompositionRows BuildMaterialRows(
        List<NorrorelTypedId> materialTypedIds,
        List<Ration> rations,
        bool isConcentrateForConcentrateRations,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper,
        ConcurrentDictionary<int, List<NorrorelTypedId>> newMaterialsAddedToRationCompositionByRation,
        Dictionary<(int RationId, NorrorelTypedId MaterialTypedId), string> constraintSnapshotsByRowIdentifier,
        string defaultAbsoluteConstraintTypeName,
        string defaultPercentualConstraintTypeName,
        string defaultConcentrateConstraintTypeName,
        BestmixSharedBusinessServices businessServices) {
        var materialRows = new List<BatchProcessingRationChangeCompositionPerMaterialRow>();
        var rationRows = new List<BatchProcessingRationChangeCompositionPerRationRow>();
        var rationAndMaterialRows = new List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>();
        var useRecipeVersions = businessServices.ApplicationSettings.UseRecipeVersions;

        foreach (var materialTypedId in materialTypedIds) {
            foreach (var ration in rations) {
                // Concentrate handling applies only when the ration is formulated as concentrate
                // and the caller also asks for it; either flag alone uses the ration's own
                // constraints.
                var formulateAsConcentrate = ration.FormulateAsConcentrate && isConcentrateForConcentrateRations;
                // A ration with no entry falls back to an empty collection, so the Add check below
                // is simply false for it.
                var newMaterialsAddedToRationComposition = newMaterialsAddedToRationCompositionByRation.GetValueForKey(ration.Id) ?? [];
                MaterialConstraint currentMaterialConstraint;
                if (formulateAsConcentrate) {
                    // A ration handled as concentrate must contain a concentrate sub-formula, or
                    // First throws. The constraint matches on its Id or CloneFromId, its type name
                    // and its concentrate flag. FirstOrDefault yields null when none matches.
                    currentMaterialConstraint = ration.IncludedSubFormulas.First(x => x.IsConcentrate).MaterialConstraints.FirstOrDefault(p => (p.Id == materialTypedId.Id || p.CloneFromId == materialTypedId.Id) && p.MaterialTypeName == materialTypedId.DomainTypeName && p.IsConcentrate);
                } else {
                    currentMaterialConstraint = ration.MaterialConstraints.Find(materialTypedId, false);
                }

                string changeCompositionResultName;
                bool isReadOnly;
                string originalConstraintSnapshot;
                // The placeholder's type is chosen in order: concentrate first, then absolute,
                // otherwise percentual. Its snapshot is taken from the placeholder itself, and the
                // row is NoAction and read-only so it cannot be edited.
                if (currentMaterialConstraint == null) {
                    var constraintTypeName = formulateAsConcentrate ? defaultConcentrateConstraintTypeName : ration.HasAbsoluteComposition ? defaultAbsoluteConstraintTypeName : defaultPercentualConstraintTypeName;
                    currentMaterialConstraint = new MaterialConstraint(materialTypedId, formulateAsConcentrate) {Use = true, ConstraintTypeName = constraintTypeName};
                    originalConstraintSnapshot = new ConstraintSnapshot(currentMaterialConstraint).ToJson();
                    changeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name;
                    isReadOnly = true;
                } else {
                    // The lookup key uses the constraint's own typed id, which in the concentrate
                    // case can differ from the loop id when the match came through CloneFromId. A
                    // missing snapshot gives null, which never equals a JSON string, so the row
                    // becomes Update unless it was added.
                    originalConstraintSnapshot = constraintSnapshotsByRowIdentifier.GetValueOrDefault((ration.Id, currentMaterialConstraint.MaterialTypedId));
                    isReadOnly = false;
                    // Add is checked before the snapshot comparison, so a newly added material is
                    // reported as Add even if it has changed since.
                    if (newMaterialsAddedToRationComposition.Contains(materialTypedId)) {
                        changeCompositionResultName = BestmixChangeCompositionResult.Add.Name;
                    } else if (originalConstraintSnapshot != new ConstraintSnapshot(currentMaterialConstraint).ToJson()) {
                        changeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    } else {
                        changeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name;
                    }
                }

                // Passes the same condition as formulateAsConcentrate, so the filter token agrees
                // with the constraint source chosen above.
                var rationPossibleConstraintTypesFilterValue = GetConstraintTypesFilterValue(ration, ration.FormulateAsConcentrate && isConcentrateForConcentrateRations, businessServices);
                // A percentual ration takes the token of formulaTranslatedEnumHelper; any other
                // ration takes the token of the in-percent helper.
                var rationTranslatedEnumKey = ration.IsPercentual ? formulaTranslatedEnumHelper.Token : formulaTranslatedInPercentEnumHelper.Token;
                // Types are sorted by DisplaySequence, and this one list instance is shared by all
                // three rows of the pair.
                var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(rationTranslatedEnumKey).OrderBy(x => x.DisplaySequence).ToList();
                var rowForRation = new BatchProcessingRationChangeCompositionPerRationRow(ration.Id, materialTypedId, currentMaterialConstraint, rationTranslatedEnumKey, changeCompositionResultName, null, rationPossibleConstraintTypesFilterValue, constraintTypes, originalConstraintSnapshot, isReadOnly);
                var rowForRationAndMaterial = new BatchProcessingRationChangeCompositionPerRationAndMaterialRow(ration.Id, materialTypedId, currentMaterialConstraint, rationTranslatedEnumKey, changeCompositionResultName, null, rationPossibleConstraintTypesFilterValue, constraintTypes, originalConstraintSnapshot, isReadOnly, useRecipeVersions);
                // Copies the limits, Use and type name from rowForRation, so this row shows
                // whatever the per-ration row constructor derived from the constraint.
                var rowForMaterial = new BatchProcessingRationChangeCompositionPerMaterialRow {
                    MaterialId = materialTypedId.Id,
                    MaterialTypeName = materialTypedId.DomainTypeName,
                    FormulaId = ration.Id,
                    ConstraintTypeName = rowForRation.ConstraintTypeName,
                    Use = rowForRation.Use,
                    VisualMinimum = rowForRation.VisualMinimum,
                    VisualMaximum = rowForRation.VisualMaximum,
                    VisualLowerLimit = rowForRation.VisualLowerLimit,
                    VisualUpperLimit = rowForRation.VisualUpperLimit,
                    TranslatedEnumKey = rowForRation.TranslatedEnumKey,
                    PossibleConstraintTypesFilterValue = rationPossibleConstraintTypesFilterValue,
                    ChangeCompositionResultName = changeCompositionResultName,
                    ConstraintTypes = constraintTypes,
                    OriginalConstraintSnapshot = originalConstraintSnapshot,
                    IsReadOnly = isReadOnly,
                };
                // The three lists are appended in lockstep, so the same index refers to the same
                // ration-material pair in each list.
                rationRows.Add(rowForRation);
                materialRows.Add(rowForMaterial);
                rationAndMaterialRows.Add(rowForRationAndMaterial);
            }
        }

        return new BatchProcessingRationChangeCompositionRows(materialRows, rationRows, rationAndMaterialRows);
    }

    /// <summary>
    /// Unlike BuildMaterialRows, this never creates placeholders, never reports Add and passes no
    /// read-only flag. Pairs where the ration has no consolidated constraint produce no row, so the
    /// lists can be shorter than materials × rations.
    /// </summary>
    public static BatchProcessingRationChangeCompositionRows BuildConsolidatedMaterialRows(
        List<NorrorelTypedId> consolidatedMaterialTypedIds,
        List<Ration> rations,
        bool isConcentrateForConcentrateRations,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper,
        Dictionary<(int RationId, NorrorelTypedId MaterialTypedId), string> constraintSnapshotsByRowIdentifier,
        BestmixSharedBusinessServices businessServices) {
        var materialRows = new List<BatchProcessingRationChangeCompositionPerMaterialRow>();
        var rationRows = new List<BatchProcessingRationChangeCompositionPerRationRow>();
        var rationAndMaterialRows = new List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>();
        var useRecipeVersions = businessServices.ApplicationSettings.UseRecipeVersions;

        foreach (var consolidatedMaterialTypedId in consolidatedMaterialTypedIds) {
            foreach (var ration in rations) {
                var formulateAsConcentrate = ration.FormulateAsConcentrate && isConcentrateForConcentrateRations;
                // Looks up by id and by the effective concentrate flag, so a ration formulated as
                // concentrate only matches concentrate consolidated constraints when the caller's
                // flag is also set.
                var currentConsolidatedMaterialConstraint = ration.ConsolidatedMaterialConstraints.Find(consolidatedMaterialTypedId.Id, formulateAsConcentrate);
                if (currentConsolidatedMaterialConstraint == null) {
                    continue;
                }

                // Keyed by the consolidated constraint's own typed id rather than the loop id.
                var originalConstraintSnapshot = constraintSnapshotsByRowIdentifier.GetValueOrDefault((ration.Id, currentConsolidatedMaterialConstraint.MaterialTypedId));
                // As in BuildMaterialRows, a missing stored snapshot is null and always yields
                // Update.
                var changeCompositionResultName = originalConstraintSnapshot != new ConstraintSnapshot(currentConsolidatedMaterialConstraint).ToJson()
                    ? BestmixChangeCompositionResult.Update.Name
                    : BestmixChangeCompositionResult.NoAction.Name;
                var rationPossibleConstraintTypesFilterValue = GetConstraintTypesFilterValue(ration, ration.FormulateAsConcentrate && isConcentrateForConcentrateRations, businessServices);
                var rationTranslatedEnumKey = ration.IsPercentual ? formulaTranslatedEnumHelper.Token : formulaTranslatedInPercentEnumHelper.Token;
                // Consolidated rows use their own set of translated constraint types, ordered by
                // DisplaySequence the same way as the material types.
                var consolidatedConstraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker
                    .GetTranslatedConsolidatedMaterialConstraintTypes(rationTranslatedEnumKey)
                    .OrderBy(x => x.DisplaySequence)
                    .ToList();
                var rowForRation = new BatchProcessingRationChangeCompositionPerRationRow(ration.Id, consolidatedMaterialTypedId, currentConsolidatedMaterialConstraint, rationTranslatedEnumKey, changeCompositionResultName, null, rationPossibleConstraintTypesFilterValue, consolidatedConstraintTypes, originalConstraintSnapshot);
                var rowForRationAndMaterial = new BatchProcessingRationChangeCompositionPerRationAndMaterialRow(ration.Id, consolidatedMaterialTypedId, currentConsolidatedMaterialConstraint, rationTranslatedEnumKey, changeCompositionResultName, null, rationPossibleConstraintTypesFilterValue, consolidatedConstraintTypes, originalConstraintSnapshot, useRecipeVersions);
                // Fills ConsolidatedConstraintTypeName and ConsolidatedConstraintTypes instead of
                // the plain constraint fields. Use and IsReadOnly are not set here.
                var rowForMaterial = new BatchProcessingRationChangeCompositionPerMaterialRow {
                    MaterialId = consolidatedMaterialTypedId.Id,
                    MaterialTypeName = consolidatedMaterialTypedId.DomainTypeName,
                    FormulaId = ration.Id,
                    ConsolidatedConstraintTypeName = rowForRation.ConsolidatedConstraintTypeName,
                    VisualMinimum = rowForRation.VisualMinimum,
                    VisualMaximum = rowForRation.VisualMaximum,
                    VisualLowerLimit = rowForRation.VisualLowerLimit,
                    VisualUpperLimit = rowForRation.VisualUpperLimit,
                    TranslatedEnumKey = rowForRation.TranslatedEnumKey,
                    PossibleConstraintTypesFilterValue = rationPossibleConstraintTypesFilterValue,
                    ChangeCompositionResultName = changeCompositionResultName,
                    ConsolidatedConstraintTypes = consolidatedConstraintTypes,
                    OriginalConstraintSnapshot = originalConstraintSnapshot,
                };
                // Appended in lockstep, so the three lists stay index-aligned even when pairs are
                // skipped.
                rationRows.Add(rowForRation);
                materialRows.Add(rowForMaterial);
                rationAndMaterialRows.Add(rowForRationAndMaterial);
            }
        }

        return new BatchProcessingRationChangeCompositionRows(materialRows, rationRows, rationAndMaterialRows);
    }

    /// <summary>
    /// Builds the filter token from the ration's properties. Reference-nutrient constraints are
    /// allowed only when the ration has both a reference nutrient id and a value, and that flag
    /// fills two positions. The evaporation test also fills two positions: it is true when the
    /// factor differs from 1 by more than 0.00001, so 0.95 gives true and 1.000001 gives false.
    /// </summary>
    private static string GetConstraintTypesFilterValue(Ration ration, bool isConcentrate, BestmixSharedBusinessServices services) {
        // Reads settings through a new ApplicationSettings built from the context, separate from
        // businessServices.ApplicationSettings used by the builders. Only
        // ReferenceExternalConstraintId is taken from it, to set the last flag.
        var applicationSettings = new ApplicationSettings(services.Context);
        var referenceNutrientConstraintsPossible = ration.ReferenceNutrientId.HasValue && ration.ReferenceNutrientValue.HasValue;
        return FormulaMaterialConstraintHelper.GenerateToken(
            true,
            ration.HasAbsoluteComposition,
            referenceNutrientConstraintsPossible,
            referenceNutrientConstraintsPossible,
            false,
            isConcentrate,
            Math.Abs(ration.EvaporationFactor - 1.0) > 0.00001,
            Math.Abs(ration.EvaporationFactor - 1.0) > 0.00001,
            applicationSettings.ReferenceExternalConstraintId.HasValue);
    }
}
