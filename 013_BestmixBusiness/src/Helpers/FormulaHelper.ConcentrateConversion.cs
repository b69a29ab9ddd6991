/*
 * Converts a formula's concentrate between two forms and fills formulas with production and
 * analysis data. ConvertSubRecipe2Concentrate expands the concentrate sub-recipe into the main
 * formula's constraints, composition and remarks, and can hand back clones of the originals, which
 * RestoreConstraints later writes back. SetDataFromConcentrate instead copies a concentrate recipe
 * onto the main formula while keeping a fixed list of the main formula's own properties.
 * RefreshFormulaRelatedData loads cache, discount and production data for a formula and its
 * included sub-formulas in order, and ApplyProductionProperties2Integer turns that data into
 * minimums, capacities, step values and dosing places on the constraints.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers
{
  public sealed partial class FormulaHelper
  {
    /// <summary>
    /// Sets production data on each material constraint of formula, using a helper built for
    /// mainFormula and formula. The production minimum comes from the threshold when the setting
    /// allows it, and capacity is always set. The step value comes from the rounding factor when
    /// the setting or alwaysApplyRoundingFactorAsStepValue asks for it. SetDataFromConcentrate
    /// calls RefreshFormulaRelatedData just before calling this.
    /// </summary>
    private void ApplyProductionProperties2Integer(Formula mainFormula, Formula formula, bool applyDosingPlace, bool alwaysApplyRoundingFactorAsStepValue = false)
    {
      var calc = new FormulaCalculateProductionPropertiesHelper(_businessServices, mainFormula, formula);

      var useRoundingFactorAsStepValue = UseRoundingFactorAsStepValue(mainFormula,formula);

      // The minimum is only overwritten when the setting is on; otherwise each constraint keeps
      // its current ProductionMinimum.
      if (UseThresholdAsProductionMinimum(mainFormula, formula))
      {
        foreach (var formulaMaterialConstraint in formula.MaterialConstraints)
        {
          formulaMaterialConstraint.ProductionMinimum = calc.GetThreshold(formulaMaterialConstraint.MaterialTypeName, formulaMaterialConstraint.Id,
            formulaMaterialConstraint.IsConcentrate, false);
        }
      }

      // Capacity is overwritten for every constraint, whatever the settings say.
      foreach (var formulaMaterialConstraint in formula.MaterialConstraints)
      {
        formulaMaterialConstraint.Capacity = calc.GetCapacity(formulaMaterialConstraint.MaterialTypeName, formulaMaterialConstraint.Id,
          formulaMaterialConstraint.IsConcentrate, false);
      }

      if (useRoundingFactorAsStepValue|| alwaysApplyRoundingFactorAsStepValue)
      {
        foreach (var formulaMaterialConstraint in formula.MaterialConstraints)
        {
          // Returns a rounding factor name and whether it came from the loading sheet; the name is
          // converted to a number for StepValue, and the flag is stored alongside it.
          var (roundingFactorName, fromLoadingSheet) = calc.GetRoundingFactor(formulaMaterialConstraint.MaterialTypeName, formulaMaterialConstraint.Id,
            formulaMaterialConstraint.IsConcentrate, false);

          formulaMaterialConstraint.StepValue = RoundingFactorConverter.GetRoundingNumericValue(roundingFactorName);
          formulaMaterialConstraint.StepValueFromLoadingSheet = fromLoadingSheet;
        }
      }

      if (applyDosingPlace)
      {
        // Dosing places are only applied to RecipeBase formulas; for any other Formula,
        // applyDosingPlace has no effect.
        if (formula is RecipeBase recipeBase)
        {
          DosingPlaceHelper.ApplyDosingPlaceProperty(recipeBase, calc);
        }
      }

    }



    /// <summary>
    /// These three checks pass the application settings and both formulas to
    /// ApplicationSettingsHelper, so the answer is given per pair of formulas.
    /// </summary>
    public bool UseRoundingFactorAsStepValue(Formula mainFormula, Formula formula)
    {
      return ApplicationSettingsHelper.UseRoundingFactorAsStepValue(_businessServices.ApplicationSettings, mainFormula, formula);
    }

    public bool UseThresholdAsProductionMinimum(Formula mainFormula, Formula formula)
    {
      return ApplicationSettingsHelper.UseThresholdAsProductionMinimum(_businessServices.ApplicationSettings, mainFormula, formula);
    }

    public bool UseMaterialCapacityForOptimization(Formula mainFormula, Formula formula)
    {
      return ApplicationSettingsHelper.UseMaterialMaxCapacityForOptimization(_businessServices.ApplicationSettings, mainFormula, formula);
    }

    /// <summary>
    /// Single-formula form: wraps the formula in a list and uses the list overload.
    /// </summary>
    public async Task<Dictionary<int, Recipe>> ConvertConcentrate2SubRecipe(Formula formula, List<Recipe> allRecipes = null)
    {
      return await ConvertConcentrate2SubRecipe(new List<Formula> { formula }, allRecipes);
    }

    /// <summary>
    /// Returns recipes keyed by Id. When allRecipes is null, it loads only the recipes that are
    /// referenced by constraints that are both concentrate and recipe base, across all formulas. If
    /// there is no such constraint, nothing is queried and the result is empty. When allRecipes is
    /// given, every recipe in it is returned, without filtering by the formulas.
    /// </summary>
    public async Task<Dictionary<int, Recipe>> ConvertConcentrate2SubRecipe(List<Formula> formulas, List<Recipe> allRecipes = null)
    {

      if (allRecipes == null)
      {
        var idsToLoad = formulas
          .SelectMany(f => f.MaterialConstraints.Where(x => x.IsConcentrate && x.IsRecipeBase).Select(x => x.Id))
          .ToList();
        allRecipes = idsToLoad.Any()
          ? await new FormulaGetFormulasHelper(_businessServices).GetFormulas<Recipe>(new Bestmix.Domain.FunctionArguments.Formulas.FormulaGetFormulasArg(Bestmix.Domain.DomainTypes.BestmixDomainType.Recipe.Name, idsToLoad, false, true, null))
          : new List<Recipe>();
      }


      // ToDictionary throws if two recipes share an Id.
      return allRecipes.ToDictionary(x => x.Id, x => x);
    }

    /// <summary>
    /// Builds an empty concentrate recipe for the ration. It gets a negative id below the ration's
    /// own id and below any negative sub-formula id. It copies the ration's subtype, reference
    /// nutrient, currency, total weight and factor-100 setting, and starts with no evaporation and
    /// an evaporation factor built from 0.
    /// </summary>
    public static Recipe CreateDummyConcentrate(Ration ration)
    {
      var includeRecipe = new Recipe
      {
        Id = DetermineNewSubRecipeId(ration),
        FolderId = int.MinValue,
        DomainSubTypeName = ration.DomainSubTypeName,
        ReferenceNutrientId = ration.ReferenceNutrientId,
        ReferenceNutrientValue = ration.ReferenceNutrientValue,
        CurrencyId = ration.CurrencyId,
        TotalWeight = ration.TotalWeight,
        Evaporation = null,
        EvaporationFactor = EvaporationFactorHelper.EvaporationFactor(0),
        ApplyFactor100ToCompositionOverride = ration.ApplyFactor100ToComposition
      };

      return includeRecipe;
    }

    /// <summary>
    /// Undoes ConvertSubRecipe2Concentrate using the collections it returned. Each non-null
    /// collection is written back onto the main formula; a null one means nothing was saved, and
    /// the current collection is left as it is.
    /// </summary>
    public static void RestoreConstraints(Formula mainFormula, MaterialConstraintCollection originalMaterialConstraints,
      CompositionValueCollection originalComposition, CompositionRemarkValueCollection originalCompositionRemark)
    {
      if (originalMaterialConstraints != null)
      {
        mainFormula.MaterialConstraints.OverwriteFrom(originalMaterialConstraints, false);
      }

      if (originalComposition != null)
      {
        mainFormula.Composition.OverwriteFrom(originalComposition, false);
      }

      if (originalCompositionRemark != null)
      {
        mainFormula.CompositionRemark.OverwriteFrom(originalCompositionRemark, false);
      }


      // The first concentrate sub-formula then has its own constraints converted to main type and
      // flagged as concentrate, through CorrectConstraints.
      var concentrate = mainFormula.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
      if (concentrate != null)
      {
        CorrectConstraints(concentrate);
      }

    }

    /// <summary>
    /// Calculates the analysis on a clone and returns the clone, so the result must be read from
    /// the returned product, not from originalProduct. Related data is refreshed for the product
    /// and its included sub-formulas with production properties, but without dosing places or
    /// products.
    /// </summary>
    public async Task<Product> RecalculateAnalysisForProduct(Product originalProduct)
    {
      var tempProduct = originalProduct.Clone();

      await RefreshFormulaRelatedData(tempProduct, true, true, false, false);

      var formulaCache = tempProduct.FormulaRelatedData.FormulaCache;

      var calculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);

      var compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);

      // UnmixComposition is given the product twice plus its composition; the values it returns
      // feed the analysis calculation below.
      var compositionValues = this.UnmixComposition(tempProduct, tempProduct, false, tempProduct.Composition, null,
        UnmixRecipeBaseValidator);

      // The total of outgoing values is passed on only for an absolute composition; for example,
      // values 40, 35 and 25 give 100. Otherwise the total is null.
      var absoluteRecipeCompositionTotal = tempProduct.HasAbsoluteComposition ? compositionValues.Sum(x => x.ValueOutgoing) : (double?)null;
      var hasAnalysis = new HasAnalysis(tempProduct.AnalysisBase, tempProduct.PerBaseForAnalysisUnit, absoluteRecipeCompositionTotal,
        tempProduct.ReferenceNutrientBase, tempProduct.ReferenceNutrientId, tempProduct.ReferenceNutrientValue,
        tempProduct.Density, tempProduct.Analysis);



      // Sub-products set to use historical analysis contribute their stored Analysis, keyed by
      // typed id; ToDictionary throws if two such sub-products share a typed id.
      var analysisValuesForHistorical =
        tempProduct.IncludedSubProducts.Where(x => x.UseAnalysisOptionName == BestmixProductMasterUseOption.Historical.Name).ToDictionary(x => x.GetTypedId(), x => x.Analysis);

      compositionAnalysisCalculator.CalculateAnalysis(hasAnalysis, compositionValues, formulaCache, calculatorData,
        tempProduct.IngredientOverlays, tempProduct.IngredientsCache?.IngredientAnalysisValuesCache, analysisValuesForHistorical);

      // Drops analysis rows in which all six absolute and supply values are null, so every
      // remaining row has at least one of them.
      tempProduct.Analysis.RemoveRange(tempProduct.Analysis.Where(x =>
        x.ValueAbsolute == null && x.ReferenceValueAbsolute == null && x.PreviousSolutionValueAbsolute == null && x.SupplyValueAbsolute == null &&
        x.SupplyValueOnProduct == null && x.SupplyValueOnDryMatter == null).ToList());

      // Dry matter is read from the HasAnalysis object after CalculateAnalysis has run on it.
      tempProduct.DryMatterValue = hasAnalysis.DryMatterValue;

      return tempProduct;
    }

    /// <summary>
    /// Picks an id below every negative sub-formula id and below the formula's own id. With sub ids
    /// -1, -3 and 5, the lowest is -3, giving -4. With no negative ids, DefaultIfEmpty gives 0, so
    /// the result is -1. If the formula's own id is -5, neither value is below it, so the result
    /// becomes -6.
    /// </summary>
    public static int DetermineNewSubRecipeId(Formula formula)
    {
      var id = (formula.IncludedSubFormulas.Where(x => x.Id < 0).Select(x => x.Id)).DefaultIfEmpty().Min() - 1;
      if (formula.Id <= id)
      {
        id = formula.Id - 1;
      }

      return id;
    }


    /// <summary>
    /// Acts only on a ration formulated as a concentrate that has a concentrate sub-formula;
    /// otherwise nothing changes.
    /// </summary>
    public void SetIngredientPricelistForConcentrate(Ration ration)
    {
      if (ration != null && ration.FormulateAsConcentrate)
      {
        var conc = ration.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate);
        if (conc != null)
        {
          // The concentrate-specific pricelist wins; when it is null, the ration's own pricelist
          // id is used.
          conc.FormulaIngredientPricelistId = ration.FormulaConcentrateIngredientPricelistId ?? ration.FormulaIngredientPricelistId;
          // An override of 0 counts as unset. For example, a concentrate override of 0 with a
          // ration override of 7 gives 7; if both are 0 or null, the result is null.
          conc.IngredientPricelistIdOverride = (ration.ConcentrateIngredientPricelistIdOverride == 0 ? null : ration.ConcentrateIngredientPricelistIdOverride) ??
                                               (ration.IngredientPricelistIdOverride == 0 ? null : ration.IngredientPricelistIdOverride);
        }
      }
    }

    /// <summary>
    /// Copies a concentrate recipe onto mainFormula. dataForInclude supplies the pricelist,
    /// maximum-dosing and sub-composition settings, and related data are refreshed and production
    /// properties applied only when it is given. With a null includeConcentrateRecipe, only the
    /// pricelist override (when dataForInclude is given) and the maximum-dosing flag are set.
    /// </summary>
    public async Task SetDataFromConcentrate(Formula mainFormula, Formula dataForInclude, Recipe includeConcentrateRecipe)
    {
      SetDataFromConcentrateInMainFormula(mainFormula, includeConcentrateRecipe);

      var applyProductionPropertiesAndDosingPlace = dataForInclude != null;

      if (dataForInclude != null)
      {
        // The item-level override is preferred; if it is null, the include data's formula
        // pricelist is used.
        mainFormula.IngredientPricelistIdOverride = dataForInclude.IngredientPricelistIdOverride ?? dataForInclude.FormulaIngredientPricelistId;
      }

      // Without dataForInclude, the flag is false.
      mainFormula.MaximumDosingByConcentrate = dataForInclude?.UseMaximumDosingForConcentrate ?? false;

      if (includeConcentrateRecipe != null)
      {
        // The id, weight and analysis assignments below are made on this clone, not on the recipe
        // that was passed in.
        var includeRecipeDto = NorrorelCloner.Clone(includeConcentrateRecipe);
        // The main formula takes the recipe's CalculationWeight here, before the saved-property
        // list below, which names CalculationWeight, is built.
        mainFormula.CalculationWeight = includeRecipeDto.CalculationWeight;
        // The clone gets the main formula's id and total weight, so these stay the same when the
        // clone is copied onto the main formula.
        includeRecipeDto.Id = mainFormula.Id;
        includeRecipeDto.TotalWeight = mainFormula.TotalWeight;
        // AnalysisBase and PerBaseForAnalysisUnit are computed by the formula (OnProduct; from the
        // absolute-composition and feeding-rate flags), so they already follow the main formula's
        // settings; the reference nutrient base is the reference nutrient value.
        includeRecipeDto.AnalysisAbsolute = mainFormula.AnalysisAbsolute;
        includeRecipeDto.ReferenceNutrientValue = mainFormula.ReferenceNutrientValue;
        // The clone's analysis values are overwritten from the main formula's analysis.
        includeRecipeDto.Analysis.OverwriteFrom(mainFormula.Analysis, true);



        // Names the main formula's properties to keep. After mainFormula is overwritten from the
        // clone, their saved values are reapplied, so identity, codes, calculation, production,
        // optimization and pricelist settings stay those of the main formula. The other copied
        // properties come from the recipe.
        var savedProperties = new NorrorelSavedSettings(mainFormula, "Name", "CodeInFolder", "CodeFull", "Description1", "Description2", "DomainSubTypeName", "YearIndex", "YearIndexDisplaySequence",
                    "ProductionYearFrom", "ProductionYearTill", "DisplaySequence", "Calculate", "IsActive", "LastCalculationDateTime", "LastCalculationErpOrderId", "NutritionistUserId",
                    "IsDummyConcentrate", "ProductionMinimumFactor", "ProductionMaximumFactor", "CalculationWeight", nameof(mainFormula.TotalWeight),
                    nameof(mainFormula.AnalysisBase), "AnalysisAbsolute", nameof(mainFormula.PerBaseForAnalysisUnit), nameof(mainFormula.ReferenceNutrientBase),
                    nameof(mainFormula.IngredientsCache), nameof(mainFormula.FormulaRelatedData), nameof(mainFormula.FormulateAsConcentrate), "IsOriginalFormula",
                    "OriginalFormulaId", nameof(mainFormula.FormulaIngredientPricelistId),
                    nameof(mainFormula.IngredientPricelistIdOverride), "NotIncludeAvoidCombxGroup", "OptimizationTypeOption",
                    nameof(mainFormula.Analysis), "OperatorAreFixed", "OperatorAreFixedOption", nameof(mainFormula.Evaporation),
                    nameof(mainFormula.VisualEvaporationOnTop), nameof(mainFormula.EvaporationFactor), nameof(mainFormula.VisualConcentrateEvaporationOnTop), nameof(mainFormula.ApplyFactor100ToComposition),
                    "AddAdditionalWaterByTemperature", "TemperatureProduct", "TemperatureConcentrate",
                    "ProductionMinimum", "ProductionMaximum", "CapacityAll", "StepValuesAll", "UseRoundingFactorAsStepValue",
                    "UseThresholdAsProductionMinimum", "MinimumProductionForJob", "MaximumBinSize", "ExceedLimitIngredientId", "ExceedLimitIngredientDescription", "ExceedLimitThreshold", "ExceedLimitMaxOfProduction",
            "IsTemporary", "OptimizationZoneOption", "UseMaximumDosingForConcentrate", "VisualOptimizationModel",
            "IsOptimizing", "NutrientsMaximizerId", "MaximumCostPerFeedUnit", "MinimumCostReductionPercentage",
            "IncludedSubFormulasOnAnalysis", "AddLocalWaterByPerBaseCalculation", "AbsolutePerBase", "TypedId"
            , "ManualCapacityAndStepValue", "AnalysisUnitOption", "PerBaseForAnalysisUnitOption");

        mainFormula.OverwriteFrom(includeRecipeDto, false);
        savedProperties.ReapplyPropertyValuesOnInstance();
        savedProperties.Clear();


        if (applyProductionPropertiesAndDosingPlace)
        {
          // The refresh includes dosing places; the production properties are then applied with
          // the main formula as both formulas, and with the rounding factor always used as step
          // value.
          await RefreshFormulaRelatedData(mainFormula, true, true, true, false);


          ApplyProductionProperties2Integer(mainFormula, mainFormula, true, true);
        }


        mainFormula.Composition.OverwriteFrom(includeRecipeDto.Composition, false);


        // Runs only when the main formula has sub-compositions and include data is given. The
        // include data's concentrate sub-composition is copied into the main formula's
        // sub-composition with the same id. refComp is the include data's own object, so its Id
        // and Concentrate flag are changed there as well.
        if (mainFormula.MoreContentsForConstraints.SubCompositions != null && dataForInclude != null)
        {
          var includedSubComposition =
            dataForInclude.MoreContentsForConstraints.SubCompositions.FirstOrDefault(x => x.Concentrate);
          if (includedSubComposition != null)
          {
            var refComp = includedSubComposition.Composition;
            var mainSubComposition = mainFormula.MoreContentsForConstraints.SubCompositions.Find(includedSubComposition.Id, true);
            if (mainSubComposition != null && refComp != null)
            {
              refComp.Id = mainSubComposition.Id;
              refComp.Concentrate = true;

              mainSubComposition.Composition.OverwriteFrom(refComp, false);
            }
          }
        }

        // voor de uitbesteding en het optimaliseren naar formule
        mainFormula.MaterialConstraints.OverwriteFrom(includeRecipeDto.MaterialConstraints, false);
        // The constraints taken from the recipe are converted to main type and flagged as
        // concentrate.
        CorrectConstraints(mainFormula);

        mainFormula.CompositionRemark.OverwriteFrom(includeRecipeDto.CompositionRemark, false);

        // Formula items are rebuilt from the recipe, and only items whose target exists in the new
        // formula are kept. For an ingredient, that means a composition line with the same
        // material type and number; for a recipe, an included sub-formula; for a product, an
        // included sub-product. Any other item is dropped. The collection is created on the first
        // recipe item if it is missing.
        if (mainFormula.FormulaItems != null)
        {
          mainFormula.FormulaItems.Clear();
        }

        if (includeRecipeDto.FormulaItems != null)
        {
          foreach (var formulaItem in includeRecipeDto.FormulaItems)
          {
            if (mainFormula.FormulaItems == null)
            {
              mainFormula.FormulaItems = new FormulaItemCollection();
            }
            if ((formulaItem is IngredientFormulaItem ing) && mainFormula.Composition.Any(x => x.MaterialTypeName == ing.MaterialTypeName && x.Id == ing.MaterialNumber))
            {
              mainFormula.FormulaItems.Add(formulaItem);
            }
            else if ((formulaItem is RecipeFormulaItem rec) && mainFormula.IncludedSubFormulas.Any(x => x.Id == rec.Id))
            {
              mainFormula.FormulaItems.Add(formulaItem);
            }
            else if ((formulaItem is ProductFormulaItem pro) && mainFormula.IncludedSubProducts.Any(x => x.Id == pro.Id))
            {
              mainFormula.FormulaItems.Add(formulaItem);
            }
          }
        }


        // The formula pricelist id is cleared after the copy; the pricelist override set above was
        // among the reapplied properties and remains.
        mainFormula.FormulaIngredientPricelistId = null;
      }


    }

    private void SetDataFromConcentrateInMainFormula(Formula mainFormula, Recipe includeConcentrateRecipe)
    {
      // Evaporation is stored as a fraction and shown as a percentage. For example, 0.05 becomes
      // 5. Without a concentrate recipe the value is left as it is.
      if (includeConcentrateRecipe != null)
      {
        mainFormula.VisualConcentrateEvaporationOnTop.VisualValue = includeConcentrateRecipe.Evaporation * 100;
      }
    }

    /// <summary>
    /// Every constraint is converted from include type to main type and flagged as concentrate; it
    /// is the counterpart of the main-to-include conversion in ConvertSubRecipe2Concentrate.
    /// </summary>
    private static void CorrectConstraints(Formula formula)
    {
      formula.MaterialConstraints.ForEach(x =>
      {
        ConvertConstraintTypeFromIncludeToMain(x);
        x.IsConcentrate = true;
      });
    }



    /// <summary>
    /// Replaces the concentrate entry of a formula formulated as a concentrate with the contents of
    /// its sub-formula. The first recipe-base concentrate constraint is swapped for cloned
    /// sub-formula constraints, the concentrate composition line for scaled sub-formula lines, and
    /// the concentrate remarks for the sub-formula's remarks. The returned tuple holds clones taken
    /// before the change only when returnOriginalCollections is true and a conversion happened.
    /// Otherwise all three are null, which RestoreConstraints treats as nothing to restore.
    /// </summary>
    public static Tuple<MaterialConstraintCollection, CompositionValueCollection, CompositionRemarkValueCollection> ConvertSubRecipe2Concentrate(Formula mainFormula, bool returnOriginalCollections)
    {
      MaterialConstraintCollection originalMaterialConstraints = null;
      CompositionValueCollection originalComposition = null;
      CompositionRemarkValueCollection originalCompositionRemark = null;

      if (mainFormula.FormulateAsConcentrate)
      {
        var materialConstraints = mainFormula.MaterialConstraints;
        var composition = mainFormula.Composition;
        var compositionRemark = mainFormula.CompositionRemark;

        var concentrateConstraint =
          materialConstraints.FirstOrDefault(x => x.IsRecipeBase && x.IsConcentrate);
        if (concentrateConstraint != null)
        {
          if (returnOriginalCollections)
          {
            originalMaterialConstraints = materialConstraints.Clone();
            originalComposition = composition.Clone();
            originalCompositionRemark = compositionRemark.Clone();
          }

          var subFormula = mainFormula.GetSubFormula(concentrateConstraint.MaterialTypedId);

          materialConstraints.Remove(concentrateConstraint);
          materialConstraints.AddRange(subFormula.MaterialConstraints.Clone()
            .Select(x =>
            {
              ConvertConstraintTypeFromMainToInclude(x);
              x.IsConcentrate = true;
              return x;
            }));

          // Scale factor for the sub-composition amounts. It is 1 unless the formula is percentual
          // and the concentrate line exists; then it is the concentrate's AmountOnBase, or 0 if
          // that has no value. For example, a concentrate at 0.3 on base with a sub item at 0.5
          // gives 0.15.
          var total = 1.0;
          var concentrateComposition =
            composition.Find(concentrateConstraint.MaterialTypedId, true);
          if (concentrateComposition != null)
          {
            if (mainFormula.IsPercentual)
            {
              total = concentrateComposition.AmountOnBase.GetValueOrDefault();
            }

            composition.Remove(concentrateComposition);
          }

          // The sub-formula's composition items are cloned before they are changed and added,
          // just as the constraints are.
          composition.AddRange(subFormula.Composition.Clone().Select(x =>
          {
            x.IsConcentrate = true;
            x.AmountOnBase = x.AmountOnBase * total;
            return x;
          }));

          // Every concentrate remark is removed, then each remark of the sub-formula is added as a
          // new value with the same typed id and value.
          var remarkToRemove = compositionRemark.Where(x => x.IsConcentrate).ToList();
          compositionRemark.RemoveRange(remarkToRemove);
          compositionRemark.AddRange(subFormula.CompositionRemark.Select(x =>
          {
            return new CompositionRemarkValue(x.MaterialTypedId, true, x.Value);
          }));
        }
      }

      return new Tuple<MaterialConstraintCollection, CompositionValueCollection, CompositionRemarkValueCollection>(originalMaterialConstraints,
        originalComposition, originalCompositionRemark);
    }

    /// <summary>
    /// Loads related data for the formula and, with processIncludes, for its included sub-formulas,
    /// and hands the records out by position. The first record goes to the formula, then one to
    /// each sub-formula in order. The record count must therefore equal the formula count, or an
    /// exception is thrown before anything is assigned. Production-property fields are copied only
    /// when applyProductionProperties is set; the cache and discounts are always copied.
    /// </summary>
    public async Task RefreshFormulaRelatedData(Formula formula, bool applyProductionProperties = true, bool processIncludes = true, bool applyDosingPlace = false, bool alsoProducts = false)
    {
      var dataList = await FormulaRefreshFormulaRelatedData(formula, applyProductionProperties, processIncludes);
      var formulas = new List<Formula> { formula };
      if (processIncludes)
      {
        formulas.AddRange(formula.IncludedSubFormulas);
      }

      if (dataList.Count != formulas.Count)
      {
        throw new Exception("Number of related data records is not the same as number of formulas");
      }

      foreach (var formulaToFill in formulas)
      {
        var formulaRelatedData = dataList.First();

        formulaToFill.FormulaRelatedData.FormulaCache = formulaRelatedData.FormulaCache;

        if (applyProductionProperties)
        {
          formulaToFill.FormulaRelatedData.CustomerProductionProperties = formulaRelatedData.CustomerProductionProperties;
          formulaToFill.FormulaRelatedData.IngredientProductionPropertiesForFormulaSite = formulaRelatedData.IngredientProductionPropertiesForFormulaSite;
          formulaToFill.FormulaRelatedData.RecipeProductionPropertiesForFormulaSite = formulaRelatedData.RecipeProductionPropertiesForFormulaSite;
          formulaToFill.FormulaRelatedData.ProductProductionPropertiesForFormulaSite = formulaRelatedData.ProductProductionPropertiesForFormulaSite;
        }

        formulaToFill.FormulaRelatedData.MaterialDiscountsForFormulaCustomer = formulaRelatedData.MaterialDiscountsForFormulaCustomer;
        // Drops the used record so that the next formula takes the next one.
        dataList = dataList.Skip(1).ToList();
      }

      if (applyProductionProperties)
      {
        // Production properties are applied only after every formula has received its data.
        await ApplyProductionProperties(formula, alsoProducts, applyDosingPlace, false);
      }
    }
  }
}
