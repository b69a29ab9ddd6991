/*
 * Builds the grid rows for a batch replacement of materials in rations. For each ration and each
 * requested source-to-target material change, it finds the matching material constraint, decides
 * the primary and alternate change results, and adds one row to each of three lists: per material,
 * per ration, and per ration and material. The per-material row copies its constraint display
 * values from the per-ration row, and all three lists stay aligned by index, so entry i in each
 * describes the same ration and change. GetConstraintTypesFilterValue supplies a token, derived
 * from the ration and application settings, that each row carries as its filter for selectable
 * constraint types.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition
{
    public class RationReplaceCompositionRowBuilder
    {
        /// <summary>
        /// With no rations, or no changes for any ration, all three lists come back empty.
        /// </summary>
        public static (
            List<BatchProcessingRationChangeCompositionPerMaterialRow> rowsPerMaterial,
            List<BatchProcessingRationChangeCompositionPerRationRow> rowsPerRation,
            List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> rowsPerRationAndMaterial)
        BuildRows(
            Dictionary<int, List<ReplaceMaterialChanges>> materialsTypedIdsByRationId,
            Dictionary<int, MaterialConstraintCollection> materialConstraintsByRationId,
            List<Ration> rations,
            bool isConcentrateForConcentrateRations,
            FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
            FormulaTranslatedEnumHelper formulaTranslatedEnumHelperPercentual,
            BestmixSharedBusinessServices businessServices,
            bool takeOverAmount)
        {
            var batchProcessingRationChangeCompositionPerMaterialRowList = new List<BatchProcessingRationChangeCompositionPerMaterialRow>();
            var batchProcessingRationChangeCompositionPerRationRowList = new List<BatchProcessingRationChangeCompositionPerRationRow>();
            var batchProcessingRationChangeCompositionPerRationAndMaterialRowList = new List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>();

            // Read once and passed only to the per-ration-and-material rows.
            var useRecipeVersions = businessServices.ApplicationSettings.UseRecipeVersions;

            foreach (Ration ration in rations)
            {
                // Every ration in rations must have an entry in both dictionaries, because the
                // indexers throw KeyNotFoundException otherwise. Entries for ids not in rations
                // are never read.
                List<ReplaceMaterialChanges> materialsTypedIds = materialsTypedIdsByRationId[ration.Id];
                var constraints = materialConstraintsByRationId[ration.Id];

                foreach (ReplaceMaterialChanges materialTypedId in materialsTypedIds)
                {
                    var gridRow1 = new BatchProcessingRationChangeCompositionPerMaterialRow
                    {
                        MaterialId = materialTypedId.TargetMaterialTypedId.Id,
                        MaterialTypeName = materialTypedId.TargetMaterialTypedId.DomainTypeName
                    };

                    MaterialConstraint? targetConstraint;
                    MaterialConstraint? sourceConstraint;
                    // Concentrate rations in concentrate mode match a constraint by its own id or
                    // the id it was cloned from, together with the same domain type name and
                    // IsConcentrate. The first match wins.
                    if (ration.FormulateAsConcentrate && isConcentrateForConcentrateRations)
                    {
                        targetConstraint = constraints.FirstOrDefault(p =>
                            (p.Id == materialTypedId.TargetMaterialTypedId.Id
                             || p.CloneFromId == materialTypedId.TargetMaterialTypedId.Id)
                            && p.MaterialTypeName == materialTypedId.TargetMaterialTypedId.DomainTypeName
                            && p.IsConcentrate);
                        sourceConstraint = constraints.FirstOrDefault(p =>
                            (p.Id == materialTypedId.SourceMaterialTypedId.Id
                             || p.CloneFromId == materialTypedId.SourceMaterialTypedId.Id)
                            && p.MaterialTypeName == materialTypedId.SourceMaterialTypedId.DomainTypeName
                            && p.IsConcentrate);
                    }
                    else
                    {
                        targetConstraint = constraints.Find(materialTypedId.TargetMaterialTypedId, false);
                        sourceConstraint = constraints.Find(materialTypedId.SourceMaterialTypedId, false);
                    }

                    // The target's constraint is preferred, and the source's is used only when the
                    // target has none. If neither is found, the whole build stops, with both typed
                    // ids stored in Exception.Data.
                    MaterialConstraint? constraint = targetConstraint ?? sourceConstraint;
                    if (constraint is null)
                    {
                        var message = $"{ration.Code} - site id: {ration.SiteId} - customer id: {ration.CustomerId}";
                        throw new Exception($"Both target and source material could not be found in ration \"{message}\". Check {nameof(Exception)}.{nameof(Exception.Data)} for more information.")
                        {
                            Data =
                                {
                                    ["Source material"] = materialTypedId.SourceMaterialTypedId.ToString(),
                                    ["Target material"] = materialTypedId.TargetMaterialTypedId.ToString(),
                                }
                        };
                    }

                    var isTargetValid = materialTypedId.IsTargetValid;

                    // Depends only on the ration and the settings, so it is the same for every
                    // change of one ration, although it is recomputed for each change.
                    var possibleConstraintTypesFilterValue = GetConstraintTypesFilterValue(ration, ration.FormulateAsConcentrate && isConcentrateForConcentrateRations, businessServices);

                    // When the target is not yet in the ration, both names are Replace if the
                    // target is valid and NoAction otherwise. When the target exists,
                    // takeOverAmount decides the order: true gives ReplaceAndAddTo with NoAction
                    // as the alternate, and false gives NoAction with ReplaceAndAddTo as the
                    // alternate. For example, TargetExists true with takeOverAmount false yields
                    // NoAction and ReplaceAndAddTo.
                    string changeCompositionResultName = !materialTypedId.TargetExists
                        ? (isTargetValid ? BestmixChangeCompositionResult.Replace.Name : BestmixChangeCompositionResult.NoAction.Name)
                        : (takeOverAmount ? BestmixChangeCompositionResult.ReplaceAndAddTo.Name : BestmixChangeCompositionResult.NoAction.Name);
                    string alternateChangeCompositionResultName = !materialTypedId.TargetExists
                        ? (isTargetValid ? BestmixChangeCompositionResult.Replace.Name : BestmixChangeCompositionResult.NoAction.Name)
                        : (takeOverAmount ? BestmixChangeCompositionResult.NoAction.Name : BestmixChangeCompositionResult.ReplaceAndAddTo.Name);

                    // The chosen token is handed to both row constructors and also selects the
                    // constraint types listed below.
                    var relevantTranslatedEnumHelper = ration.IsPercentual ? formulaTranslatedEnumHelper.Token : formulaTranslatedEnumHelperPercentual.Token;

                    // This sorted list is given to both constructed rows and later copied to the
                    // per-material row.
                    var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintTypes(relevantTranslatedEnumHelper)
                        .OrderBy(x => x.DisplaySequence)
                        .ToList();

                    // Null when the per-material row's Material is null or does not implement
                    // IHasVersion.
                    var version = (gridRow1.Material as IHasVersion)?.Version;

                    var gridRow2 = new BatchProcessingRationChangeCompositionPerRationRow(
                        ration.Id,
                        materialTypedId.TargetMaterialTypedId,
                        constraint,
                        relevantTranslatedEnumHelper,
                        changeCompositionResultName,
                        alternateChangeCompositionResultName,
                        possibleConstraintTypesFilterValue,
                        constraintTypes,
                        string.Empty,
                        false)
                    {
                        TakeOverAmount = takeOverAmount,
                        Version = version,
                        IsTargetNotValid = !isTargetValid,
                    };

                    // Built from the same inputs as the per-ration row, plus useRecipeVersions.
                    var gridRow3 = new BatchProcessingRationChangeCompositionPerRationAndMaterialRow(
                        ration.Id,
                        materialTypedId.TargetMaterialTypedId,
                        constraint,
                        relevantTranslatedEnumHelper,
                        changeCompositionResultName,
                        alternateChangeCompositionResultName,
                        possibleConstraintTypesFilterValue,
                        constraintTypes,
                        string.Empty,
                        false,
                        useRecipeVersions)
                    {
                        TakeOverAmount = takeOverAmount,
                        Version = version,
                        IsTargetNotValid = !isTargetValid,
                    };

                    // The per-material row takes its constraint type, use, visual limits and
                    // constraint types from the per-ration row, so this block must follow that
                    // row's construction.
                    gridRow1.FormulaId = ration.Id;
                    gridRow1.ConstraintTypeName = gridRow2.ConstraintTypeName;
                    gridRow1.Use = gridRow2.Use;
                    gridRow1.VisualMinimum = gridRow2.VisualMinimum;
                    gridRow1.VisualMaximum = gridRow2.VisualMaximum;
                    gridRow1.VisualLowerLimit = gridRow2.VisualLowerLimit;
                    gridRow1.VisualUpperLimit = gridRow2.VisualUpperLimit;
                    gridRow1.TranslatedEnumKey = gridRow2.TranslatedEnumKey;
                    gridRow1.PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue;
                    gridRow1.ChangeCompositionResultName = changeCompositionResultName;
                    gridRow1.AlternateChangeCompositionResultName = alternateChangeCompositionResultName;
                    gridRow1.TakeOverAmount = gridRow2.TakeOverAmount;
                    gridRow1.ConstraintTypes = gridRow2.ConstraintTypes;
                    gridRow1.IsTargetNotValid = !isTargetValid;
                    gridRow1.IsReadOnly = false;

                    // Adding to all three lists in the same iteration keeps them aligned by index.
                    batchProcessingRationChangeCompositionPerRationRowList.Add(gridRow2);
                    batchProcessingRationChangeCompositionPerMaterialRowList.Add(gridRow1);
                    batchProcessingRationChangeCompositionPerRationAndMaterialRowList.Add(gridRow3);
                }
            }
            return (
                batchProcessingRationChangeCompositionPerMaterialRowList,
                batchProcessingRationChangeCompositionPerRationRowList,
                batchProcessingRationChangeCompositionPerRationAndMaterialRowList);
        }

        /// <summary>
        /// Builds the filter token from ration properties and settings. The percentual flag passed
        /// to the token is always true.
        /// </summary>
        private static string GetConstraintTypesFilterValue(
            Ration ration,
            bool isConcentrate,
            BestmixSharedBusinessServices businessServices)
        {
            var hasAbsoluteComposition = ration.HasAbsoluteComposition;
            var asPercentual = true;
            // A reference nutrient counts only when both its id and its value are set. In that
            // case, reduced needs and ungrouped evaporation are ignored.
            var hasReferenceNutrient = ration.ReferenceNutrientId.HasValue && ration.ReferenceNutrientValue.HasValue;
            var ignoreReducedNeeds = hasReferenceNutrient;
            var ignoreExcretion = false;
            var ignoreEvaporationUngrouped = hasReferenceNutrient;
            // Evaporation applies when the factor differs from 1 by more than 0.00001: a factor of
            // 1.000005 gives false, and 0.95 gives true.
            var applyEvaporation = Math.Abs(ration.EvaporationFactor - 1.0d) > 0.00001d;
            var applyEvaporationGrouped = applyEvaporation;
            // A new ApplicationSettings is built from the context on each call. The flag is true
            // when ReferenceExternalConstraintId has a value.
            var applyRelativeAlternateMaterialAlert =
                new ApplicationSettings(businessServices.Context).ReferenceExternalConstraintId.HasValue;

            string toReturn = FormulaMaterialConstraintHelper.GenerateToken(
                    asPercentual, hasAbsoluteComposition,
                    ignoreReducedNeeds, ignoreEvaporationUngrouped, ignoreExcretion, isConcentrate,
                    applyEvaporation, applyEvaporationGrouped, applyRelativeAlternateMaterialAlert);
            return toReturn;
        }
    }
}
