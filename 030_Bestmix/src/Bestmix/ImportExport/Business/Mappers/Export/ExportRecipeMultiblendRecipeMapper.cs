/*
 * Builds the export record for one recipe of a multiblend project from its formula data: batch
 * weight, status, codes, descriptions, version, prices, forecast, composition rows and analysis
 * rows. Each code lookup goes through `ExportHelper.SetCode`, which writes the code through a
 * setter lambda and reports failure through `isValidAndLog`. Any failed lookup makes the method
 * return null, and so does any analysis row that fails to map. A product master version skips
 * codes, descriptions, prices, production comparison and analysis. Composition rows go through
 * `ExportRecipeMultiblendFormulaDataCompositionValueMapper` and analysis rows through
 * `ExportAnalysisValueMapper`, with the converters and helpers built once per call and shared by
 * both.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Calculation;
using Bestmix.ImportExport.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Domain.Dtos;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportRecipeMultiblendRecipeMapper
{
    /// <summary>
    /// Returns null when the recipe, site or customer code cannot be resolved, or when an analysis
    /// row cannot be mapped. A composition item that maps to null is only left out and does not
    /// abort the recipe.
    /// </summary>
    public static async Task<ImportExportFormulaDataRecipe?> Map(
        RecipeMultiblend recipeMultiblend,
        FormulaProjectFormula recipe,
        FormulaData mainFormulaData,
        FormulaData? productFormulaData,
        RecipeMultiblendDimensionData dimensionData,
        bool exportPrices,
        bool isProductMasterVersion,
        NutrientSelectionValueCollection nutrientSelectionValues,
        IBestmixSharedBusinessServices businessServices,
        ExportHelper exportHelper,
        Configuration configuration,
        Func<CodeInfo, bool> isValidAndLog)
    {
        var exportFormulaDataRecipe = new ImportExportFormulaDataRecipe();

        // Batch weight is exported only when the project takes it from the recipe; otherwise the
        // property keeps its default.
        if (recipeMultiblend.BatchWeightSourceName == BestmixBatchWeightSource.Recipe.Name)
        {
            exportFormulaDataRecipe.BatchWeight = mainFormulaData.BatchWeight;
        }

        // An optimal result of a production-type optimization is reported as the visual Production
        // status; every other case passes the raw optimization status name through, which may be
        // null.
        exportFormulaDataRecipe.Status =
            recipe.OptimizationStatusName == BestmixFormulaOptimizationStatus.Optimal.Name &&
                recipe.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name
                ? MultiblendFormulaVisualOptimizationStatus.Production.Name
                : recipe.OptimizationStatusName;

        // Because of the short-circuit, a product master version never calls `SetCode`, so its
        // recipe code stays unset.
        if (!isProductMasterVersion &&
            !await exportHelper.SetCode<ListRecipe>(code => exportFormulaDataRecipe.Code = code, recipe.Id, isValidAndLog, configuration.Settings))
        {
            return null;
        }

        if (!isProductMasterVersion)
        {
            // The list is created first because the helper adds the mapped language texts into the
            // list it is given.
            exportFormulaDataRecipe.Description = [];
            await ExportHelper.MapDescriptionsFromMultiLanguageTextRead(
                exportFormulaDataRecipe.Description, recipe.Formula.Description, configuration, exportHelper, isValidAndLog);

            exportFormulaDataRecipe.DescriptionExtended = [];
            await ExportHelper.MapDescriptionsFromMultiLanguageTextRead(
                exportFormulaDataRecipe.DescriptionExtended, recipe.Formula.ExtendedDescription, configuration, exportHelper, isValidAndLog);

            // Site and customer codes follow the same rule as the recipe code: a failed lookup
            // drops the whole recipe.
            if (!await exportHelper.SetCode<ListSite>(code => exportFormulaDataRecipe.SiteCode = code, recipe.Formula.SiteId, isValidAndLog, configuration.Settings))
            {
                return null;
            }

            if (!await exportHelper.SetCode<ListCustomer>(code => exportFormulaDataRecipe.CustomerCode = code, recipe.Formula.CustomerId, isValidAndLog, configuration.Settings))
            {
                return null;
            }
        }

        exportFormulaDataRecipe.Version = recipe.Formula.Version;

        if (!isProductMasterVersion && exportPrices)
        {
            exportFormulaDataRecipe.MBPrice = mainFormulaData.VisualMultiblendPrice;
            exportFormulaDataRecipe.SBPrice = mainFormulaData.VisualSingleblendPrice;
        }

        // The forecast is looked up by the recipe domain type and `mainFormulaData.RecipeId`. It
        // is null when there is no forecast list or no matching entry, and the same value feeds
        // the composition mapper and the cost-per-unit calculation below.
        var forecastVisualValue = dimensionData.ForecastList?.ForecastValues.Find(BestmixDomainType.Recipe.Name, mainFormulaData.RecipeId)?.VisualValue;
        exportFormulaDataRecipe.Sequence = recipe.DisplaySequence;
        exportFormulaDataRecipe.Forecast = forecastVisualValue;
        // When the recipe has no optimization type, batch projects fall back to Singleblend and
        // all others to Multiblend.
        exportFormulaDataRecipe.OptimizationTypeName = recipe.OptimizationTypeName ?? (recipeMultiblend.IsBatchProject
            ? BestmixMultiblendOptimizationType.Singleblend.Name
            : BestmixMultiblendOptimizationType.Multiblend.Name);

        exportFormulaDataRecipe.OptimizeMinPricePerRefNutr = mainFormulaData.OptimizeMinPricePerRefNutr;
        exportFormulaDataRecipe.EvaporationFactor = mainFormulaData.EvaporationFactor;

        // Production comparison values need both the project flag and product formula data.
        // `ProductCreatedOn` comes from the cached product list object with the same id as the
        // product formula data.
        if (!isProductMasterVersion &&
            recipeMultiblend.CompareWithProduction &&
            productFormulaData != null)
        {
            if (exportPrices)
                exportFormulaDataRecipe.ProductionPrice = productFormulaData.VisualMultiblendPrice;

            exportFormulaDataRecipe.ProductCreatedOn =
                businessServices.ListObjectCache.Get<ListProduct>(productFormulaData.Id).CreatedOnLocalTime;
        }

        // These helpers and the composition unit converter are built once and reused for every
        // composition item and analysis row.
        var costPerUnitHelper = new CostPerUnitHelper(businessServices.WorkingDataSet);
        var formulaDataVisualValuesHelper = new FormulaDataVisualValuesHelper(businessServices);
        var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(businessServices);

        var wds = businessServices.WorkingDataSet;
        // The display factor comes from the recipe's own formula data when the batch weight is
        // taken from the recipe. Otherwise it comes from the project, using the working data set's
        // display type override if set, else its default display type.
        var factorVisualSwingConstraints = recipeMultiblend.BatchWeightSourceName == BestmixBatchWeightSource.Recipe.Name
            ? FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormulaData)
            : FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(recipeMultiblend, wds.CompositionDisplayTypeNameOverride ?? wds.CompositionDisplayTypeName);

        exportFormulaDataRecipe.Composition = [];
        // Output order follows `mainFormulaData.Composition`.
        foreach (var formulaCompositionItem in mainFormulaData.Composition)
        {
            var exportFormulaCompositionData = await ExportRecipeMultiblendFormulaDataCompositionValueMapper.Map(
                mainFormulaData, formulaCompositionItem, forecastVisualValue, isProductMasterVersion, factorVisualSwingConstraints,
                exportHelper, businessServices, unitConverterComposition, costPerUnitHelper, formulaDataVisualValuesHelper,
                configuration, isValidAndLog);
            if (exportFormulaCompositionData != null)
                exportFormulaDataRecipe.Composition.Add(exportFormulaCompositionData);
        }

        // When no nutrient sequence is found for the animal type, Analysis stays an empty list.
        var nutrientIds = nutrientSelectionValues.GetNutrientSequenceForAnimalType(recipeMultiblend?.AnimalTypeId);
        exportFormulaDataRecipe.Analysis = [];

        if (!isProductMasterVersion && nutrientIds != null)
        {
            var unitSystemId = wds.UnitSystemId;
            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(businessServices, unitSystemId);

            // Percentual formulas use the non-absolute constraint types, others all
            // non-concentrate types, both depending on whether the recipe is liquid. On-reference
            // and on-volume types are then dropped when their basis, a valid reference nutrient or
            // a density, is missing.
            var nutrientConstraintTypes = mainFormulaData.IsPercentual
                ? FormulaNutrientConstraintHelper.GetNonAbsolute(mainFormulaData.LiquidRecipe)
                : FormulaNutrientConstraintHelper.GetAllNonConcentrate(mainFormulaData.LiquidRecipe);

            if (mainFormulaData.HasInvalidReferenceNutrientAndValue)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
            }

            if (mainFormulaData.Density == null)
            {
                nutrientConstraintTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
            }

            var systemNutrientDryMatterId = businessServices.ApplicationSettings.SystemNutrientDryMatterId;

            // Sorts nutrient ids ascending and left-joins each with its analysis values, then
            // crosses every row with every constraint type. The result is left-joined with
            // nutrient constraints on nutrient id and type name, then with swing constraints on
            // nutrient id. For example, 2 nutrients and 3 constraint types give 6 rows when each
            // join matches at most once. Missing analysis values become empty uncalculated values.
            // Missing constraints become new constraints with Use set, and SubOptimal set except
            // for the system dry matter nutrient.
            var valuesWithConstraints = nutrientIds
                .OrderBy(nutrientId => nutrientId)
                .GroupJoin(
                    mainFormulaData.Analysis,
                    nutrientId => nutrientId,
                    analysisValue => analysisValue.NutrientId,
                    (nutrientId, leftJoined1) => new { nutrientId, leftJoined1 })
                .SelectMany(a => a.leftJoined1.DefaultIfEmpty(), (a, analysisValue) => new { a, analysisValue })
                .SelectMany(a => nutrientConstraintTypes, (a, nutrientConstraintType) => new { a, nutrientConstraintType })
                .GroupJoin(
                    mainFormulaData.NutrientConstraints,
                    a => (a.a.a.nutrientId, a.nutrientConstraintType.Name),
                    nutrientConstraint => (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName),
                    (a, leftJoined2) => new { a, leftJoined2 })
                .SelectMany(a => a.leftJoined2.DefaultIfEmpty(), (a, nutrientConstraint) => new { a, nutrientConstraint })
                .GroupJoin(
                    mainFormulaData.SwingConstraints?.NutrientConstraints ?? [],
                    a => (int?)a.a.a.a.a.nutrientId,
                    nutrientSwingConstraint => nutrientSwingConstraint?.NutrientId,
                    (a, leftJoined3) => new { a, leftJoined3 })
                .SelectMany(
                    a => a.leftJoined3.DefaultIfEmpty(), (a, nutrientSwingConstraint) => new {
                        nutrientId = a.a.a.a.a.a.nutrientId,
                        analysisValue = a.a.a.a.a.analysisValue ?? new AnalysisValue() {
                            NutrientId = a.a.a.a.a.a.nutrientId,
                            UnitSystemId = unitSystemId,
                            Calculated = AnalysisValue.eCalculated.No,
                            DisplayValueAbsolute = new AnalysisDisplayValue(),
                            DisplayValueOnDryMatter = new AnalysisDisplayValue(),
                            DisplayValueOnProduct = new AnalysisDisplayValue(),
                            DisplayValueOnReferenceNutrient = new AnalysisDisplayValue()
                        },
                        nutrientConstraint = a.a.nutrientConstraint ?? new NutrientConstraint()
                        {
                            NutrientId = a.a.a.a.a.a.nutrientId,
                            ConstraintTypeName = a.a.a.a.nutrientConstraintType.Name,
                            Use = true,
                            SubOptimal = a.a.a.a.a.a.nutrientId != systemNutrientDryMatterId
                        },
                        nutrientSwingConstraint
                    });

            // The query is deferred and runs only here, so the default analysis values and
            // constraints are created during this loop.
            foreach (var valueWithConstraint in valuesWithConstraints)
            {
                // Selection values are keyed by the nutrient id as a string.
                var nstValue = nutrientSelectionValues.GetByDomainKey($"{valueWithConstraint.nutrientId}");

                // A row is exported only if its nutrient's selection enables the row's constraint
                // type. Types other than these four, such as on-volume, never pass this check.
                if (valueWithConstraint.nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.Absolute.Name && nstValue.Absolute ||
                    valueWithConstraint.nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnProduct.Name && nstValue.OnProduct ||
                    valueWithConstraint.nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnDM.Name && nstValue.OnDryMatter ||
                    valueWithConstraint.nutrientConstraint.ConstraintType.Name == BestmixFormulaNutrientValueType.OnRef.Name && nstValue.OnReferenceNutrient)
                {
                    var analysisValue = valueWithConstraint.analysisValue;
                    var nutrientConstraint = valueWithConstraint.nutrientConstraint;
                    // The standard cost per unit is derived from the constraint's visual cost unit
                    // and the recipe forecast before the row is mapped.
                    nutrientConstraint.VisualStdCostPerUnit = costPerUnitHelper.CalculateVisualStdCostPerUnit(nutrientConstraint.VisualCostUnit, forecastVisualValue);
                    var swingConstraint = valueWithConstraint.nutrientSwingConstraint;
                    var exportAnalysisValue = await ExportAnalysisValueMapper.Map(analysisValue, configuration, nutrientConstraint, swingConstraint, unitConverterNutrient, exportHelper, isValidAndLog);
                    // Unlike composition items, one analysis row that fails to map drops the whole
                    // recipe.
                    if (exportAnalysisValue == null)
                        return null;
                    exportFormulaDataRecipe.Analysis.Add(exportAnalysisValue);
                }
            }
        }

        return exportFormulaDataRecipe;
    }
}
