/*
 * Builds a formula's report data: composition, analysis, claim, price and sub-formula tables, all
 * written into the formula's own ReportData. The method first turns null nutrient filters into
 * empty lists and bulk-caches the list objects of every ingredient and sub-formula id. A
 * concentrate formula without its own concentrate recipe is then converted in place, and its
 * original collections are kept. After that, a ration gets ration, basis and concentrate tables,
 * while a recipe base gets recipe, dosing place, analysis, claim and consolidated tables, plus
 * optional tables built from re-initialized copies of its sub-formulas. An optional per-material
 * analysis table follows, and the concentrate conversion is undone last, so every table sees the
 * converted formula. A formula that is neither a ration nor a recipe base gets no tables.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.ClaimSelectionTables;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using System.Linq;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ApiFunctions;
using Newtonsoft.Json;
using Bestmix.Business.Calculation;

namespace Bestmix.Business.Helpers.Reports;

public partial class GetReportFormulaDataHelper : IGetReportEntityDataHelper
{
    /// <summary>
    /// Fills the tables on the formula instead of returning them. percentageFactor and batchFactor
    /// scale the composition tables, and toBatchWeight is passed to every table and to the
    /// concentrate factor helpers. filteredNutrientIds limits the formula's own analysis tables,
    /// while filteredIngredientNutrientIds limits the sub-formula and per-material analyses.
    /// nutrientPropertyLabelNutrientIds feeds only the property label analyses and must not be
    /// null, because ToList is called on it in both branches. When excludedDataSourceCategories is
    /// null, the production parameter and sub-formula sections are left out.
    /// </summary>
    public async Task FillFormulaCompositionAndAnalysis(Formula formula, List<int>? filteredNutrientIds,
        List<int>? filteredIngredientNutrientIds, ConfigurationSettings settings, List<int> nutrientPropertyLabelNutrientIds,
        double percentageFactor, double batchFactor, bool toBatchWeight, FormulaHelper formulaHelper,
        bool addMaterialAnalysis = false, HashSet<string> excludedDataSourceCategories = null, bool isOverviewReport = false)
    {
        // Without both analysis and composition no report table can be filled, so the formula is
        // left untouched and no concentrate conversion is attempted.
        if (formula.Analysis == null || formula.Composition == null)
            return;
        // Missing nutrient filters are treated as empty lists so the report table constructors
        // always receive a list.
        if (filteredNutrientIds == null)
            filteredNutrientIds = new List<int>();
        if (filteredIngredientNutrientIds == null)
            filteredIngredientNutrientIds = new List<int>();

        // Read once and shared by the unit system, language, constraint type translation and cost
        // helper below.
        var workingDataSet = _businessServices.WorkingDataSet;
        // A missing unit system id becomes 0, and that 0 is passed to most tables as is.
        var unitSystemId = workingDataSet.UnitSystemId ?? 0;

        // Ingredients and sub-formulas are gathered from the main composition and from every
        // included sub-formula. Duplicates are removed so each id is cached only once below.
        var ingredientAndSubFormulaIds = formula.Composition.Select(x => x.MaterialTypedId)
            .Concat(formula.IncludedSubFormulas.SelectMany(x => x.Composition).Select(x => x.MaterialTypedId))
            .Distinct().ToList();
        // A ration's linked concentrate recipe is not part of its composition, so its id is added
        // separately. This lets its list object be cached together with the others.
        if (formula is Ration ration && ration.ConcentrateRecipeId != null)
            ingredientAndSubFormulaIds.Add(new NorrorelTypedId
            {
                Id = ration.ConcentrateRecipeId.Value, DomainTypeName = BestmixDomainType.Recipe.Name,
            });

        // Dry matter is calculated before the concentrate conversion below. Every table, including
        // those built on the converted formula, gets these same values.
        var dryMatter =
            await new FormulaCalculateCompositionAmountsHelper(_businessServices, formulaHelper)
                .GetFormulaDryMatterValues(formula, true);

        // These three stay null unless the conversion runs. They are what RestoreConstraints gets
        // back at the end of the method.
        Bestmix.Domain.Blobs.MaterialConstraintCollection? materialConstraints = null;
        Bestmix.Domain.Blobs.CompositionValueCollection? compositionValues = null;
        Bestmix.Domain.Blobs.CompositionRemarkValueCollection? compositionRemarkValues = null;
        // A formula formulated as a concentrate without its own concentrate recipe is converted in
        // place before any report tables are built. The original material constraints, composition
        // values and remarks are kept here so the formula can be put back at the end of the
        // method.
        if (formula.FormulateAsConcentrate && formula.ConcentrateRecipeId == null)
        {
            // The tuple items are the original material constraints, composition values and
            // remarks, in that order. They must go back to RestoreConstraints in the same order.
            var backup = FormulaHelper.ConvertSubRecipe2Concentrate(formula, true);
            materialConstraints = backup.Item1;
            compositionValues = backup.Item2;
            compositionRemarkValues = backup.Item3;
        }

        // Ingredient and recipe list objects are loaded into the cache in two bulk calls before
        // the report tables are built. This keeps the table constructors from fetching them one at
        // a time.
        await _businessServices.ListObjectCache.CacheListObjects<ListIngredient>(ingredientAndSubFormulaIds
            .Where(x => x.IsIngredient()).Select(x => x.Id));
        // Ids that match neither IsIngredient nor IsRecipe are cached by neither call.
        await _businessServices.ListObjectCache.CacheListObjects<ListRecipe>(ingredientAndSubFormulaIds.Where(x => x.IsRecipe())
            .Select(x => x.Id));

        // The report language wins over the data language. If both are null, Value throws
        // InvalidOperationException.
        var languageId = settings.ReportLanguageId ?? workingDataSet.DataLanguageId.Value;
        var applicationSettings = _businessServices.ApplicationSettings;
        // This id selects the dry matter rule in the evaporation step and is handed to every
        // composition table.
        var systemNutrientDryMatterId = applicationSettings.SystemNutrientDryMatterId;
        // Resolved once per formula and passed to every composition table and to the ration's
        // constraint type translation.
        var referenceExternalConstraintName = await GetReferenceExternalConstraintName(settings, formula);
        // Checked once for the current user and handed to every composition table, including the
        // sub-formula tables.
        bool hasBlockedRecipeFunctionPermission = _businessServices
            .Context.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe);
        // Stays null for a formula that is neither a ration nor a recipe base. This also skips the
        // per-material analysis further down.
        ReportFormulaData? reportFormulaData = null;

        // In the ration branch, ration tables take both the main and the concentrate factor pairs,
        // and prices are calculated through CalculateReportPrices once all the tables exist.
        if (formula is Ration ration2)
        {
            var firstSubFormula = ration2.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);

            // Concentrate factors are taken from the first included sub-formula marked as
            // concentrate. If the ration has none, a batch weight of 0 is passed.
            var concentratePercentageFactor =
                Bestmix.Domain.Helpers.DomainReportHelper.GetPercentageFactor(firstSubFormula?.VisualBatchWeight ?? 0,
                    toBatchWeight);
            // Both concentrate factors come from the same batch weight. A ration without a
            // concentrate sub-formula therefore gets both factors for a weight of 0.
            var concentrateBatchFactor =
                Bestmix
                    .Domain
                    .Helpers
                    .DomainReportHelper
                    .GetBatchFactor(firstSubFormula?.VisualBatchWeight ?? 0, toBatchWeight);

            // The basis tables show only the non-concentrate part of the ration. The concentrate
            // rows go to the concentrate tables further down.
            var compositionValuesToShowForConcentrateTable = new Bestmix.Domain.Blobs.CompositionValueCollection();
            // The filtered rows go into new collections, so building the basis tables can't add
            // rows to or remove rows from the ration's own composition, constraint or remark
            // collections.
            compositionValuesToShowForConcentrateTable.AddRange(
                ration2.Composition.Where(x => !x.IsConcentrate));
            var materialConstraintsToShowForConcentrateTable = new Bestmix.Domain.Blobs.MaterialConstraintCollection();
            materialConstraintsToShowForConcentrateTable.AddRange(
                ration2.MaterialConstraints.Where(x => !x.IsConcentrate));
            var materialRemarkValuesToShowForConcentrateTable =
                new Bestmix.Domain.Blobs.CompositionRemarkValueCollection();
            materialRemarkValuesToShowForConcentrateTable.AddRange(
                ration2.CompositionRemark.Where(x => !x.IsConcentrate));

            // A customer id of -1 means the ration has no customer, so own materials are not
            // applied. The helper is created only for what its constructor does to the ration.
            if (ration2.CustomerId != -1)
            {
                Bestmix.Domain.DomainObjects.Customer? customer =
                    await _businessServices.DomainObjectCache.Cache<Bestmix.Domain.DomainObjects.Customer>(ration2.CustomerId, true);
                new OwnMaterialsHelper(customer, ration2);
            }

            // The tables are assigned onto the ration's own ReportData object, so anything that
            // reads ration2.ReportData later sees them.
            reportFormulaData = ration2.ReportData;

            // The collapsed and expanded ration tables differ only in the third argument. Both
            // take the full composition, concentrate rows included, both factor pairs and the
            // ration's concentrate recipe id.
            reportFormulaData.ReportRationComposition = new ReportRationComposition(
                formula, formula.GetTypedId(), false,
                formula.Composition, formula.MaterialConstraints, formula.CompositionRemark,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, concentratePercentageFactor, concentrateBatchFactor,
                toBatchWeight, settings.CompositionDisplayTypeName, languageId, unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission, ration2.ConcentrateRecipeId);
            reportFormulaData.ReportRationCompositionExpanded = new ReportRationComposition(
                formula, formula.GetTypedId(), true,
                formula.Composition, formula.MaterialConstraints, formula.CompositionRemark,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, concentratePercentageFactor, concentrateBatchFactor,
                toBatchWeight, settings.CompositionDisplayTypeName, languageId, unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission, ration2.ConcentrateRecipeId);

            // The main ration analysis honours the three show-nutrient settings. The property
            // label analysis below passes false for all three and uses its own nutrient list.
            reportFormulaData.ReportRationAnalysis =
                new ReportRationAnalysis(unitSystemId, formula.Analysis, formula.NutrientConstraints,
                    filteredNutrientIds, settings.AnalysisBaseName,
                    settings.ShowNutrientWithValues, settings.ShowNutrientWithConstraints,
                    settings.ShowNutrientWithReferenceValues, formula.AnalysisRemark);
            // ToList gives this table its own copy of the label nutrient id list.
            reportFormulaData.NutrientPropertyLabelRationAnalysis =
                new ReportRationAnalysis(unitSystemId, formula.Analysis, formula.NutrientConstraints,
                    nutrientPropertyLabelNutrientIds.ToList(),
                    settings.AnalysisBaseName, false, false, false, formula.AnalysisRemark);
            // Basis and concentrate analyses use the ration's separately held analyses and
            // constraints. The nulls stand where the recipe analysis passes product analysis,
            // calculated min-max constraints, inclusion rate, remarks, forecast and cost helper.
            reportFormulaData.ReportAnalysisBasis = new ReportFormulaAnalysis(
                unitSystemId, ration2.BasisAnalysis, null, ration2.BasisNutrientConstraints, filteredNutrientIds,
                settings.AnalysisBaseName, settings.ShowNutrientWithValues, settings.ShowNutrientWithConstraints,
                settings.ShowNutrientWithReferenceValues, null, null, null, null, null);
            reportFormulaData.ReportAnalysisConcentrate =
                new ReportFormulaAnalysis(
                    unitSystemId, ration2.ConcentrateAnalysis, null, ration2.ConcentrateNutrientConstraints,
                    filteredNutrientIds, settings.AnalysisBaseName,
                    settings.ShowNutrientWithValues, settings.ShowNutrientWithConstraints,
                    settings.ShowNutrientWithReferenceValues, null, null, null, null, null);

            // This needs both the basis and the concentrate analysis tables, so it must stay after
            // both are assigned.
            Bestmix.Domain.Helpers.DomainReportHelper.FillReportValueOnDryMatterConcentrateValues(reportFormulaData);

            // Basis tables get the non-concentrate copies and only the main percentage and batch
            // factors, not the concentrate pair.
            reportFormulaData.ReportCompositionBasis = new ReportFormulaComposition(formula, formula.GetTypedId(),
                false,
                compositionValuesToShowForConcentrateTable, null, materialConstraintsToShowForConcentrateTable, null,
                materialRemarkValuesToShowForConcentrateTable,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName, languageId,
                unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);
            // Expanded counterpart of the basis table, with the same inputs and the expand flag
            // set.
            reportFormulaData.ReportCompositionBasisExpanded = new ReportFormulaComposition(formula,
                formula.GetTypedId(), true,
                compositionValuesToShowForConcentrateTable, null, materialConstraintsToShowForConcentrateTable, null,
                materialRemarkValuesToShowForConcentrateTable,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName, languageId,
                unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);
            // Material evaluation is built only from settings, not from the formula. If no storage
            // loss setting exists, null is passed for the number of decimals.
            reportFormulaData.ReportMaterialEvaluation = new ReportFormulaMaterialEvaluation(
                settings.MaterialEvaluationIngredientCollection, settings.StorageLoss?.NumberOfDecimalsOnReport,
                languageId);

            // These are filled by one of the two branches below and passed unchanged to both
            // concentrate tables.
            var compositionValuesToShowForConcentrateCompound = new CompositionValueCollection();
            var materialConstraintsToShowForConcentrateCompound = new MaterialConstraintCollection();
            var materialRemarkValuesToShowForConcentrateCompound = new CompositionRemarkValueCollection();
            // Starts as the ration's own product composition. It is replaced only in the
            // linked-compound case when an included concentrate sub-formula exists.
            var productCompositions = formula.FormulaRelatedData.ProductData?.ProductComposition;
            // Stays null in the linked-compound case, so those concentrate tables get no related
            // concentrate id.
            int? relatedConcentrateId = default;
            // When the concentrate is linked to a compound, the concentrate table shows that
            // sub-formula's own composition and product composition. Otherwise it shows the ration
            // rows flagged as concentrate, together with the ration's concentrate recipe id.
            if (FormulaHelper.IsConcentrateLinkedToCompound(formula))
            {
                var concentrate = formula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
                // If no included sub-formula is marked as concentrate, the concentrate tables get
                // empty row collections but keep the ration's product composition.
                if (concentrate != null)
                {
                    compositionValuesToShowForConcentrateCompound.AddRange(concentrate.Composition);
                    materialRemarkValuesToShowForConcentrateCompound.AddRange(
                        concentrate.CompositionRemark);
                    // The concentrate's product composition replaces the ration's, even when the
                    // concentrate has none and the value is null.
                    productCompositions = concentrate.FormulaRelatedData.ProductData?.ProductComposition;
                    materialConstraintsToShowForConcentrateCompound.AddRange(concentrate.MaterialConstraints);
                }
            }
            else
            {
                compositionValuesToShowForConcentrateCompound.AddRange(
                    formula.Composition.Where(x => x.IsConcentrate));
                materialRemarkValuesToShowForConcentrateCompound.AddRange(
                    formula.CompositionRemark.Where(x => x.IsConcentrate));
                materialConstraintsToShowForConcentrateCompound.AddRange(
                    formula.MaterialConstraints.Where(x => x.IsConcentrate));
                
                relatedConcentrateId = ration2.ConcentrateRecipeId;
            }

            // Concentrate tables use both factor pairs. In the linked-compound case
            // relatedConcentrateId is null, and otherwise it is the ration's concentrate recipe
            // id.
            reportFormulaData.ReportCompositionConcentrate = new ReportRationCompositionConcentrate(
                formula,
                formula.GetTypedId(),
                false,
                compositionValuesToShowForConcentrateCompound,
                productCompositions,
                materialConstraintsToShowForConcentrateCompound,
                materialRemarkValuesToShowForConcentrateCompound,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, concentratePercentageFactor, concentrateBatchFactor,
                toBatchWeight,
                settings.CompositionDisplayTypeName, languageId, unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission, relatedConcentrateId);
            reportFormulaData.ReportCompositionConcentrateExpanded = new ReportRationCompositionConcentrate(
                formula,
                formula.GetTypedId(),
                true,
                compositionValuesToShowForConcentrateCompound,
                productCompositions,
                materialConstraintsToShowForConcentrateCompound,
                materialRemarkValuesToShowForConcentrateCompound,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, concentratePercentageFactor, concentrateBatchFactor,
                toBatchWeight,
                settings.CompositionDisplayTypeName, languageId, unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission, relatedConcentrateId);

            // Translates the ration's total balanced constraint type into display text in the
            // report language and the working unit system.
            reportFormulaData.ReportTotalBalancedConstraintType =
                Bestmix.Domain.Helpers.DomainReportHelper.TranslateFormulaMaterialConstraintType(toBatchWeight, false,
                    ration2.TotalBalancedConstraintType,
                    referenceExternalConstraintName, workingDataSet.UnitSystem, languageId);
            // Prices are calculated only after every ration table has been assigned.
            await CalculateReportPrices(formula, dryMatter, systemNutrientDryMatterId, settings, percentageFactor, batchFactor, toBatchWeight, languageId, unitSystemId, referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);
        }
        else if (formula is Bestmix.Domain.DomainObjects.Formulas.RecipeBase recipeBase)
        {
            // The recipe base branch serves both recipes and products. This cost helper goes to
            // the collapsed composition table and to the recipe analysis, but not to the expanded
            // composition table.
            var costPerUnitHelper = new CostPerUnitHelper(workingDataSet!);
            // The claim selection for the table id in the settings is fetched once and feeds only
            // the claims table.
            var commaSeperatedClaimSelectionTableItems =
                await new ClaimSelectionHelper(_businessServices).GetClaimSelection(settings.ClaimSelectionTableId);
            reportFormulaData = recipeBase.ReportData;
            // Missing scrap materials are filled and material weights are calculated on the recipe
            // before any composition table is built from it.
            Bestmix.Business.Helpers.Formulas.FormulaScrapHelper.FillMissingScrapMaterials(recipeBase);
            await new MaterialWeightHelper(_businessServices).CalculateAndVisualizeMaterialWeight(recipeBase);
            reportFormulaData.ReportRecipeComposition = new ReportRecipeBaseComposition(
                formula, formula.GetTypedId(), false,
                formula.Composition, formula.FormulaRelatedData.ProductData?.ProductComposition,
                formula.MaterialConstraints, recipeBase.MaterialScrapValues, formula.CompositionRemark,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName, languageId,
                unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission, costPerUnitHelper);
            reportFormulaData.ReportRecipeCompositionExpanded = new ReportRecipeBaseComposition(
                formula, formula.GetTypedId(), true,
                formula.Composition, formula.FormulaRelatedData.ProductData?.ProductComposition,
                formula.MaterialConstraints, recipeBase.MaterialScrapValues, formula.CompositionRemark,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending,
                percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName, languageId,
                unitSystemId,
                referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);

            // The dosing place table starts from the collapsed recipe composition. It is then
            // split per dosing place of the recipe, and the split result replaces the first
            // object.
            var reportFormulaCompositionDosingPlace = new ReportFormulaCompositionDosingPlace(
                reportFormulaData.ReportRecipeComposition);

            reportFormulaCompositionDosingPlace =
                DosingPlaceHelper.SplitItemsBasedOnDosingPlaces<ReportFormulaCompositionDosingPlace, ReportFormulaCompositionDosingPlaceValue>(
                    reportFormulaCompositionDosingPlace, recipeBase);

            reportFormulaData.ReportCompositionDosingPlace = reportFormulaCompositionDosingPlace;

            // The evaporation adjustment applies only with the Food feature, and only to a recipe
            // in which the recipe itself or any sub-formula has an evaporation factor other than
            // 1.
            if (_businessServices.Context.Permissions.HasFeature(BestmixFeature.Food))
            {
                // Only a Recipe takes this path, not other recipe bases. The changes are written
                // into the formula's Analysis and NutrientConstraints and are not undone in this
                // method, so the analysis tables below and the caller see the adjusted values.
                if (formula is Recipe recipe && recipe.IncludedSubFormulas.Append(formula).Any(x => x.EvaporationFactor != 1))
                {
                    //Calculate analysis and constraints against evaporation for nutrient properties if it is food type and has different evaporation factor

                    //Calculate Analysis
                    formula.IngoingAnalysis.GroupJoin(formula.Analysis,
                            ingoingAnalaysis => ingoingAnalaysis.NutrientId, analysis => analysis.NutrientId,
                            (ingoingAnalaysis, leftJoined) => new 
                            {
                                ingoingAnalaysis, 
                                leftJoined
                            })
                        .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, analysis) => new 
                        {
                            analysis, 
                            a.ingoingAnalaysis
                        })
                        .ToList().ForEach(a =>
                            {
                                // The left join keeps ingoing nutrients that have no current
                                // analysis row. Those are skipped here, so no analysis row is ever
                                // added.
                                if (a.analysis == null)
                                    return;
                                // Dry matter becomes the absolute difference between the current
                                // and ingoing value. For example, 88 current and 92 ingoing give
                                // 4. Every other nutrient gets the ingoing value scaled by the
                                // moisture share added to it. With dry matter 90, an ingoing 20
                                // and a current 5 give 0.1 * 20 + 5 = 7.
                                if (a.analysis.NutrientId == systemNutrientDryMatterId)
                                    a.analysis.ValueOnProduct = Math.Abs((a.analysis.ValueOnProduct ?? 0) - (a.ingoingAnalaysis.ValueOnProduct ?? 0));
                                else
                                    a.analysis.ValueOnProduct = (Math.Abs(100 - (formula.DryMatterValue ?? 0)) / 100) * (a.ingoingAnalaysis.ValueOnProduct ?? 0) + (a.analysis.ValueOnProduct ?? 0); 
                                
                            }
                        );
                    
                    //Calculate Constraints 
                    formula.IngoingNutrientConstraints.GroupJoin(formula.NutrientConstraints,
                            ingoingNutrientConstraints => ingoingNutrientConstraints.NutrientId,
                            nutrientConstraints => nutrientConstraints.NutrientId,
                            (ingoingNutrientConstraints, leftJoined) => new 
                            {
                                ingoingNutrientConstraints, 
                                leftJoined
                            })
                        .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, nutrientConstraints) => new 
                        {
                            nutrientConstraints, 
                            a.ingoingNutrientConstraints
                        })
                        .ToList().ForEach(a =>
                            {
                                // As with the analysis, ingoing constraints without a matching
                                // current constraint are skipped, and no constraint is added.
                                if (a.nutrientConstraints == null)
                                    return;
                                // Minimum and maximum constraints use the same rule as the
                                // analysis values above. Missing bounds count as 0, so a
                                // constraint without a bound gets a value after this step.
                                if (a.nutrientConstraints.NutrientId == systemNutrientDryMatterId)
                                {
                                    // For dry matter, each bound is replaced by its distance from
                                    // the ingoing Target. For example, a minimum of 88 with a
                                    // target of 92 becomes 4, and a maximum of 95 becomes 3.
                                    a.nutrientConstraints.Minimum = Math.Abs((a.nutrientConstraints.Minimum ?? 0) -
                                                                             (a.ingoingNutrientConstraints.Target ?? 0));
                                    a.nutrientConstraints.Maximum = Math.Abs((a.nutrientConstraints.Maximum ?? 0) -
                                                                             (a.ingoingNutrientConstraints.Target ?? 0));
                                }
                                else
                                {
                                    // The ingoing Target is scaled by the moisture share. For
                                    // example, with dry matter 90, a target of 20 and a minimum of
                                    // 3, the minimum becomes 0.1 * 20 + 3 = 5.
                                    a.nutrientConstraints.Minimum = (Math.Abs(100 - (formula.DryMatterValue ?? 0)) / 100) *
                                                                    (a.ingoingNutrientConstraints.Target ?? 0)
                                                                    + (a.nutrientConstraints.Minimum ?? 0);
                                    a.nutrientConstraints.Maximum = (Math.Abs(100 - (formula.DryMatterValue ?? 0)) / 100) *
                                                                    (a.ingoingNutrientConstraints.Target ?? 0)
                                                                    + (a.nutrientConstraints.Maximum ?? 0);
                                }
                            }
                        );
                }
            }

            // Built after the evaporation step, so it shows any adjusted values. Calculated
            // min-max constraints and forecast are passed only for a Recipe and are null for other
            // recipe bases.
            reportFormulaData.ReportRecipeAnalysis =
                new ReportFormulaAnalysis(unitSystemId, formula.Analysis, formula.FormulaRelatedData.ProductData?.ProductAnalysis,
                    formula.NutrientConstraints, filteredNutrientIds,
                    settings.AnalysisBaseName, settings.ShowNutrientWithValues,
                    settings.ShowNutrientWithConstraints, settings.ShowNutrientWithReferenceValues,
                    (formula as Recipe)?.CalculatedMinMaxNutrientConstraints, recipeBase.InclusionRate,
                    formula.AnalysisRemark, (formula as Recipe)?.ForecastValue, costPerUnitHelper);
            reportFormulaData.ReportRecipeClaims =
                new ReportFormulaClaims(recipeBase.ClaimValues, commaSeperatedClaimSelectionTableItems);
            // The consolidated composition is computed by a shared function, comes back as JSON
            // and is deserialized into rows for the table below.
            var functionResponse =
                await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaConsolidatedComposition,
                    recipeBase, null);
            var consolidatedComposition =
                functionResponse.Result.Json.FromJson<ConsolidatedCompositionRowCollection>();
            // This argument object takes the unit system id straight from the working data set as
            // a nullable value, not the unitSystemId defaulted to 0 above.
            var arg = new ReportFormulaConsolidatedCompositionArg(percentageFactor, batchFactor,
                settings.CompositionDisplayTypeName, workingDataSet!.UnitSystemId, languageId, true);
            reportFormulaData.ReportRecipeConsolidatedComposition =
                new ReportFormulaConsolidatedComposition(consolidatedComposition, arg);

            // Recipes get calculated constraint conversion and full report prices. Products get
            // production parameters and pricelist prices. Any other recipe base gets neither.
            if (formula is Recipe recipeWithAnalysis)
            {
                // The analysis calculator is built only when at least one of the two calculated
                // collections has entries.
                if (recipeWithAnalysis.CalculatedMinMaxNutrientConstraints?.Any() == true ||
                    recipeWithAnalysis.CalculatedMinMaxConcentrateRatioConstraints?.Any() == true)
                {
                    var analysisCalculator =
                        await AnalysisCalculatorFactory.BuildAnalysisCalculator(recipeWithAnalysis, _businessServices, recipeWithAnalysis.PerBaseForAnalysisUnit);

                    // Calculated minimum and maximum are stored in base units. They are scaled by
                    // the display factor of one unit for each nutrient and constraint type, so the
                    // report shows them in display units.
                    if (recipeWithAnalysis.CalculatedMinMaxNutrientConstraints != null)
                    foreach (var constraint in recipeWithAnalysis.CalculatedMinMaxNutrientConstraints)
                    {
                        // The display value of 1 is used as a scale. With a factor of 10, a
                        // calculated minimum of 0.5 becomes 5. The values are scaled in place, so
                        // a second pass over the same recipe would scale them again.
                        var factor = analysisCalculator.ConvertValueToDisplayValue(1, constraint.NutrientId,
                            constraint.ConstraintTypeName);
                        constraint.CalculatedMinimum *= factor;
                        constraint.CalculatedMaximum *= factor;
                    }

                    // Concentrate ratio constraints are converted by a separate helper that uses
                    // the same calculator.
                    if (recipeWithAnalysis.CalculatedMinMaxConcentrateRatioConstraints?.Any() == true)
                        new FormulaCalculateVisualNutrientConstraintsHelper(_businessServices)
                            .CalculateVisualCalculatedMinMaxConcentrateRatioConstraints(
                                recipeWithAnalysis.CalculatedMinMaxConcentrateRatioConstraints, analysisCalculator);
                }

                // Recipes are priced here, after all their tables and calculated constraints are
                // set.
                await CalculateReportPrices(formula, dryMatter, systemNutrientDryMatterId, settings, percentageFactor, batchFactor, toBatchWeight, languageId, unitSystemId, referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);
            }
            else if (formula is Bestmix.Domain.DomainObjects.Formulas.Product)
            {
                // Production parameters are added only when an exclusion list is given and does
                // not name them. A null list yields null, which is not false, so nothing is added.
                if (excludedDataSourceCategories?.Contains("MaterialProductionParameters") == false)
                {
                    // Production properties are loaded for the product itself. Each report row is
                    // matched to one by ingredient id and original site id.
                    var materialProductionProperties = await GetMaterialProductionProperties(formula);
                    // Each composition row gets the production property of the same material and
                    // site. Rows with no match keep theirs unchanged.
                    foreach (var compositionValue in reportFormulaData.ReportComposition)
                    {
                        // If several properties share the same material and site, FirstOrDefault
                        // takes the first.
                        var productionProperty = materialProductionProperties.FirstOrDefault(pp =>
                            pp.IngredientId == compositionValue.MaterialId && pp.OriginalSiteId == compositionValue.siteId);
                        if (productionProperty == null)
                            continue;

                        // The matched property object itself is assigned and its Unit is
                        // overwritten. Rows matching the same property therefore share one object,
                        // and the unit of the last such row remains.
                        compositionValue.ProductionProperties = productionProperty;
                        compositionValue.ProductionProperties.Unit = compositionValue.UnitSystem.CompositionUnit.Description;
                    }

                    // The same matching is repeated on the expanded recipe composition, so its
                    // rows get production properties too.
                    foreach (var compositionValue in reportFormulaData.ReportRecipeCompositionExpanded)
                    {
                        var productionProperty = materialProductionProperties.FirstOrDefault(pp =>
                            pp.IngredientId == compositionValue.MaterialId && pp.OriginalSiteId == compositionValue.siteId);
                        if (productionProperty == null)
                            continue;

                        compositionValue.ProductionProperties = productionProperty;
                        compositionValue.ProductionProperties.Unit = compositionValue.UnitSystem.CompositionUnit.Description;
                    }
                }
                // Products price only against assigned pricelists. Without a pricelist, the report
                // prices are reset.
                if (reportFormulaData.HasPricelistAssigned)
                    await CalculateReportPricesForPricelists(formula, dryMatter, systemNutrientDryMatterId, settings, percentageFactor, batchFactor, toBatchWeight, languageId, unitSystemId, referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);
                else
                    ResetReportPrices(formula.ReportData);
            }

            // The property label analysis turns off all three show filters, uses the label
            // nutrient list and is built after any evaporation adjustment.
            reportFormulaData.NutrientPropertyLabelRecipeAnalysis =
                new ReportFormulaAnalysis(unitSystemId, formula.Analysis, formula.FormulaRelatedData.ProductData?.ProductAnalysis,
                    formula.NutrientConstraints, nutrientPropertyLabelNutrientIds.ToList(),
                    settings.AnalysisBaseName, false,
                    false, false, (formula as Recipe)?.CalculatedMinMaxNutrientConstraints,
                    recipeBase.InclusionRate,
                    formula.AnalysisRemark);

            // Sub-formula tables are built only for non-overview reports, and only when an
            // exclusion list is given that names neither sub-formulas nor sub-products.
            if (!isOverviewReport && excludedDataSourceCategories?.Contains("SubFormulas") == false && excludedDataSourceCategories?.Contains("SubProducts") == false)
            {
                // Only sub-formula rows with a positive material id get their own table. They are
                // processed in order of nesting level.
                var subFormulaAndProductIngredients = reportFormulaData.ReportRecipeCompositionExpanded
                    .Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name || x.MaterialTypeName == BestmixDomainType.Product.Name)
                    .Where(x => x.MaterialId > 0)
                    .OrderBy(x => x.Level);
                // The visualize helper, the shared entity helper and the factor map are created
                // once and reused for every sub-formula row.
                var formulaVisualizeDataHelper = new FormulaVisualizeDataHelper(_businessServices);
                // The list is replaced rather than appended to, so a repeated call starts from an
                // empty sub-formula list.
                recipeBase.ReportData.ReportSubFormulas = new List<ReportSubFormula>();
               
                var getReportDataFromEntitySharedHelper = new GetReportDataFromEntitySharedHelper(_businessServices);
                var percentageFactorsInMainFormula = new Dictionary<string, double?>();
                // Factors are summed over every recipe or product row, including rows with a
                // non-positive material id that get no table below.
                foreach (var compositionValue in reportFormulaData.ReportRecipeCompositionExpanded.Where(x =>
                             x.MaterialTypeName == BestmixDomainType.Recipe.Name ||
                             x.MaterialTypeName == BestmixDomainType.Product.Name))
                {
                    //Recipes are initialized only one time. So if recipe is included more than once in the formula,
                    //sum percentage values to be used while multiplying.
                    var subFormulaDomainKey = (compositionValue.Material as Norrorel.Framework.ListObjects.ListObject).DomainKey;
                    // A sub-formula included more than once gets a single factor equal to the sum
                    // of its amounts as a fraction. For example, 10 and 5 give 0.15.
                    if (percentageFactorsInMainFormula.ContainsKey(subFormulaDomainKey))
                    {
                        // A null Amount makes the sum for that key null. The later lookup then
                        // falls back to a factor of 1.
                        percentageFactorsInMainFormula[subFormulaDomainKey] =
                            percentageFactorsInMainFormula[subFormulaDomainKey] +
                            (compositionValue.Amount / 100);
                    }
                    else
                    {
                        percentageFactorsInMainFormula.Add(subFormulaDomainKey,
                            compositionValue.Amount / 100);
                    }
                }
                // Sub-formulas are mapped by typed id so nested recipe and product lists can be
                // rebuilt from the already loaded objects. Duplicate typed ids would make these
                // Add calls throw.
                var localSubFormulasByTypedId = recipeBase.IncludedSubFormulas.Where(x => x.Id > 0).ToDictionary(
                    x => x.GetTypedId(),
                    x => new List<RecipeBase> { x });
                // Sub-formulas with negative ids are added to the same map. Sub-formulas with id 0
                // fall into neither filter and are left out.
                recipeBase.IncludedSubFormulas.Where(x => x.Id < 0).ForEach(x =>
                {
                    localSubFormulasByTypedId.Add(x.GetTypedId(),
                        new List<RecipeBase>(){x});
                });
                // A sub-formula that appears in several expanded rows gets one table per row, and
                // each table is scaled by the same summed factor.
                foreach (var compositionValue in subFormulaAndProductIngredients)
                {
                    var materialTypedId = compositionValue.MaterialTypedId;
                    // Rows whose typed id matches no included sub-formula get no table.
                    var linkedSubFormula =
                        formula.IncludedSubFormulas.FirstOrDefault(x => x.GetTypedId() == materialTypedId);
                    if (linkedSubFormula == null)
                        continue;

                    // A row counts as a product when either the main formula or this sub-formula
                    // is a product. This decides between reload and clone and whether the nested
                    // lists are rebuilt.
                    var isProduct = formula.GetTypedId().IsProduct() ||
                                    linkedSubFormula.GetTypedId().IsProduct();
                    // Negative ids mark rows that are not yet stored. Products are reloaded as
                    // stored. Recipes are cloned, and the clone's rows get back the id they were
                    // cloned from, so the original formula keeps its ids.
                    if (linkedSubFormula.Composition.Any(x => x.Id < 0))
                    {
                        if (isProduct)
                        {
                            // The stored formula is read by mapped domain type and id. The as cast
                            // gives null if the result is not a RecipeBase.
                            linkedSubFormula =
                                await getReportDataFromEntitySharedHelper.GetFormula(
                                    linkedSubFormula.GetMappedDomainType(), linkedSubFormula.Id) as
                                    RecipeBase;
                        }
                        else
                        {
                            // Each negative-id row must carry a CloneFromId, or Value throws
                            // InvalidOperationException.
                            linkedSubFormula =
                                NorrorelCloner.Clone(linkedSubFormula);
                            linkedSubFormula.Composition.Where(x => x.Id < 0).ForEach(x =>
                            {
                                x.Id = x.CloneFromId!.Value;
                                x.CloneFromId = null;
                            });
                            linkedSubFormula.MaterialConstraints.Where(x => x.Id < 0).ForEach(x =>
                            {
                                x.Id = x.CloneFromId!.Value;
                                x.CloneFromId = null;
                            });
                        }
                    }

                    // The sub-formula is initialized through the client initialize function and
                    // deserialized again, so the code below works on a new object rather than the
                    // included one.
                    var initializeFunctionResponse =
                        await _businessServices.ExecuteFunction(ApiFunction.FormulaInitializeForClient, linkedSubFormula,
                            new FunctionArgument {Json = linkedSubFormula.ToJsonWithoutRelatedData()});
                    // The type to deserialize follows the sub-formula itself, not the isProduct
                    // flag, which also counts the main formula.
                    if (linkedSubFormula.GetTypedId().IsProduct())
                        linkedSubFormula =
                            initializeFunctionResponse.Result.Json.FromJson<Bestmix.Domain.DomainObjects.Formulas.Product>();
                    else
                        linkedSubFormula =
                            initializeFunctionResponse.Result.Json.FromJson<Bestmix.Domain.DomainObjects.Formulas.Recipe>();

                    // For recipes, the nested sub-recipes and sub-products are replaced with the
                    // locally held instances, each domain key kept once.
                    if (!isProduct)
                    {
                        // Each nested sub-recipe is swapped for the local instance with the same
                        // typed id, or kept if there is none. DistinctBy then keeps the first
                        // instance per domain key.
                        linkedSubFormula.IncludedSubRecipes.OverwriteFrom(new OverwritableCollection<Bestmix.Domain.DomainObjects.Formulas.Recipe>(linkedSubFormula.IncludedSubRecipes.SelectMany(x => localSubFormulasByTypedId.GetValueOrDefault(x.GetTypedId(), [x]).OfType<Bestmix.Domain.DomainObjects.Formulas.Recipe>()).DistinctBy(x => x.DomainKey)), false);
                        // Same replacement for nested sub-products, filtered to the Product type.
                        linkedSubFormula.IncludedSubProducts.OverwriteFrom(new OverwritableCollection<Bestmix.Domain.DomainObjects.Formulas.Product>(linkedSubFormula.IncludedSubProducts.SelectMany(x => localSubFormulasByTypedId.GetValueOrDefault(x.GetTypedId(), [x]).OfType<Bestmix.Domain.DomainObjects.Formulas.Product>()).DistinctBy(x => x.DomainKey)), false);
                    }

                    // Visualization runs on the re-initialized sub-formula before its analysis is
                    // recalculated and its tables are built.
                    await formulaVisualizeDataHelper.VisualizeAllData(
                        new List<Formula> {linkedSubFormula}, overrideCurrencyId: null, null, true, true,
                        false, false, false, false, true);

                    // Products keep their analysis. Recipes get it recalculated against the main
                    // formula's cache.
                    if (!linkedSubFormula.GetTypedId().IsProduct())
                    {
                        // Analysis is recalculated against the main formula's formula cache, not a
                        // cache of the sub-formula.
                        await new FormulaHelper(_businessServices)
                            .CalculateAnalysis(linkedSubFormula, formula.FormulaRelatedData.FormulaCache,
                                FormulaHelper.CalculateAnalysisMode.Needed, true, false);
                    }

                    // The entry is added to the list before its tables are filled, and the tables
                    // are then set on that same object.
                    var reportSubFormula = new ReportSubFormula();
                    reportSubFormula.IncludedEntity = linkedSubFormula;

                    recipeBase.ReportData.ReportSubFormulas.Add(reportSubFormula);

                    // Sub-formula tables reuse the main formula's dry matter, settings, factors
                    // and pricelist flag. The factors are scaled to the sub-formula's share at the
                    // end of the loop.
                    reportSubFormula.ReportComposition = new ReportRecipeBaseComposition(
                        linkedSubFormula, linkedSubFormula.GetTypedId(), false,
                        linkedSubFormula.Composition, linkedSubFormula.FormulaRelatedData.ProductData?.ProductComposition,
                        linkedSubFormula.MaterialConstraints, linkedSubFormula.MaterialScrapValues,
                        linkedSubFormula.CompositionRemark,
                        linkedSubFormula.ReferenceNutrientDisplayFormatter,
                        dryMatter, systemNutrientDryMatterId, reportFormulaData.HasPricelistAssigned,
                        settings.Level1SortingMethod, settings.IsLevel1SortingAscending,
                        settings.Level2SortingMethod, settings.IsLevel2SortingAscending,
                        percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName,
                        languageId, unitSystemId, referenceExternalConstraintName, hasBlockedRecipeFunctionPermission);

                    // Sub-formula analysis is limited by the ingredient nutrient list, not the
                    // formula nutrient list.
                    reportSubFormula.ReportAnalysis =
                        new ReportFormulaAnalysis(unitSystemId, linkedSubFormula.Analysis, null,
                            linkedSubFormula.NutrientConstraints, filteredIngredientNutrientIds,
                            settings.AnalysisBaseName,
                            settings.ShowNutrientWithValues, settings.ShowNutrientWithConstraints,
                            settings.ShowNutrientWithReferenceValues,
                            (linkedSubFormula as Recipe)?.CalculatedMinMaxNutrientConstraints,
                            linkedSubFormula.InclusionRate, linkedSubFormula.AnalysisRemark);

                    // This check uses the sub-formula's own IsProduct together with the same
                    // exclusion rule as the main product branch.
                    if (linkedSubFormula.IsProduct && excludedDataSourceCategories?.Contains("MaterialProductionParameters") == false)
                    {
                        var materialProductionProperties = await GetMaterialProductionProperties(linkedSubFormula);
                        foreach (var item in reportSubFormula.ReportComposition)
                        {
                            var productionProperty = materialProductionProperties.FirstOrDefault(pp =>
                                pp.IngredientId == item.MaterialId && pp.OriginalSiteId == item.siteId);
                            if (productionProperty == null)
                                continue;

                            item.ProductionProperties = productionProperty;
                            item.ProductionProperties.Unit = item.UnitSystem.CompositionUnit.Description;
                        }
                    }

                    // The sub-formula table is scaled by its share in the main formula. Without a
                    // share, the factor is 1. For example, with a share of 0.15, a row of 40
                    // becomes 6. The batch weight is scaled the same way.
                    var percentageFactorInMainFormula =
                        percentageFactorsInMainFormula.GetValueForKey(
                            (compositionValue.Material as Norrorel.Framework.ListObjects.ListObject).DomainKey) ??
                        1;
                    // Both factors are multiplied in place on every row of this sub-formula's
                    // table.
                    reportSubFormula.ReportComposition.ForEach(x =>
                    {
                        x.PercentageFactor *= percentageFactorInMainFormula;
                        x.BatchFactor *= percentageFactorInMainFormula;
                    });
                }
            }
        }

        // The per-material analysis uses the unmixed composition, so each ingredient row can be
        // matched by its composition value id.
        if (addMaterialAnalysis && reportFormulaData != null)
        {
            var formulaTypedId = formula.GetTypedId();
            var unmixedComposition =
                formulaHelper.UnmixComposition(formula, formula);
            // Ingredient analysis is computed for the unmixed rows with a factor of 1, using the
            // formula's reference nutrient, density and ingredient overlays.
            var ingredientsAnalysis =
                await new CompositionAnalysisCalculator(this._businessServices).GetIngredientAnalysis
                (unmixedComposition, formula.FormulaRelatedData.FormulaCache, null, true, true, true, 1,
                    formula.ReferenceNutrientId, formula.ReferenceNutrientBase, formula.Density,
                    formula.IngredientOverlays, true, true, true, true, true);
            // Created once and used for both ingredient rows and sub-recipe rows.
            var analysisHelper = await AnalysisHelperFactory.Create(_businessServices);
            // This table gets false for the pricelist flag and includes scrap values. It is built
            // for rations as well as recipe bases.
            reportFormulaData.ReportMaterialAnalysis = new ReportFormulaMaterialAnalysis(formula, formula.GetTypedId(), false,
                formula.Composition,
                formula.MaterialConstraints, formula.MaterialScrapValues, formula.CompositionRemark,
                formula.ReferenceNutrientDisplayFormatter,
                dryMatter, systemNutrientDryMatterId, false,
                settings.Level1SortingMethod, settings.IsLevel1SortingAscending, settings.Level2SortingMethod,
                settings.IsLevel2SortingAscending, percentageFactor, batchFactor, toBatchWeight,
                settings.CompositionDisplayTypeName, languageId, unitSystemId, referenceExternalConstraintName,
                hasBlockedRecipeFunctionPermission);
            // Each row produced by the table constructor gets its analysis filled in place.
            foreach (var reportMaterialAnalysisValue in reportFormulaData.ReportMaterialAnalysis)
            {
                // Rows that are neither ingredients nor recipe bases get no analysis.
                if (reportMaterialAnalysisValue.IsIngredient)
                {
                    // First throws if a report row has no matching unmixed composition value.
                    var compositionValue =
                        unmixedComposition.First(x => x.Id == reportMaterialAnalysisValue.MaterialId);
                    // An ingredient with no computed analysis yields null, which is passed as is
                    // to FillMissingNutrients and GetReportIngredientAnalysis.
                    var analysis = ingredientsAnalysis.FirstOrDefault(x => x.IngredientId == compositionValue.Id)
                        ?.Analysis;
                    analysisHelper.FillMissingNutrients(analysis);
                    reportMaterialAnalysisValue.Analysis =
                        GetReportIngredientAnalysis(filteredIngredientNutrientIds, settings.AnalysisBaseName,
                            analysis);
                }
                else if (reportMaterialAnalysisValue.IsRecipeBase)
                {
                    // The sub-recipe is taken from the main formula by the row's typed id. Missing
                    // nutrients are filled before its analysis is recalculated.
                    var subRecipe = formula.GetSubFormula(reportMaterialAnalysisValue.MaterialTypedId);
                    analysisHelper.FillMissingNutrients(subRecipe.Analysis);
                    // The included formula helper changes the sub-recipe only while its analysis
                    // is calculated. Restore must follow the calculation.
                    var includedFormulaHelper = new IncludedFormulaHelper(formula, subRecipe);
                    await new FormulaHelper(_businessServices).CalculateAnalysis(subRecipe,
                        formula.FormulaRelatedData.FormulaCache, FormulaHelper.CalculateAnalysisMode.Needed, true,
                        false);
                    includedFormulaHelper.Restore();
                    reportMaterialAnalysisValue.Analysis =
                        GetReportIngredientAnalysis(filteredIngredientNutrientIds, settings.AnalysisBaseName,
                            subRecipe.Analysis);
                    // A concentrate stored with a negative id takes the main formula's concentrate
                    // recipe id.
                    if (reportMaterialAnalysisValue.IsConcentrate && subRecipe.Id < 0)
                        reportMaterialAnalysisValue.ConcentrateRecipeId = formula.ConcentrateRecipeId;
                }
            }
        }

        // Undoes the temporary concentrate conversion made before the report tables were built,
        // using the three collections saved then. It runs under the same condition as the
        // conversion, so the saved collections are non-null here. If the method exits between the
        // two points, the formula stays in its converted state.
        if (formula.FormulateAsConcentrate && formula.ConcentrateRecipeId == null)
        {
            FormulaHelper.RestoreConstraints(formula, materialConstraints!, compositionValues!, compositionRemarkValues!);
        }
    }
}
