/*
 * Prepares Multiblend main formulas, and the recipes included in them, so that they can be shown,
 * optimized and analysed. InitializeRecipeModels handles main formulas still dirty for
 * RecipeModelsInitialized. Unless the entity is already fully initialized, it first runs a fixed
 * preparation sequence over those formulas and their included recipes: default evaporation
 * factors, currency and display setup, constraint-type conversion, composition completion,
 * ingredient caches, cleanup, costs, absolute amounts and evaporation. It then applies production
 * properties, visual data, rounded weights and analysis, and clears the dirty flag.
 * InitializeRecipeModelsPostProcessing runs a shorter consumption pass for formulas dirty for
 * ModelPrepared4Post_Optimal. All steps change the shared FormulaData objects in place, using
 * formulasByTypedId and the per-main-formula material trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers;

namespace Bestmix.Business.Helpers.Multiblend;

/// <summary>
/// Helper class for initializing recipe models.
/// </summary>
public sealed partial class FormulaDataHelper
{
   #region Public methods

   /// <summary>
   /// Runs the post-optimization preparation for the main formulas that the forecast selects for
   /// one dimension. The optimization models are initialized first, then consumption data. Only
   /// formulas whose ModelPrepared4Post_Optimal phase is dirty are touched, so a second call with
   /// nothing newly dirtied does no work beyond building the forecast helper.
   /// </summary>
   public async Task InitializeRecipeModelsPostProcessing(RecipeMultiblend                    recipeMultiblend
                                                        , int                                 currentDimensionId
                                                        , List<FormulaData>                   mainFormulas
                                                        , ForecastList                        forecastList
                                                        , IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId
                                                        , RecipeMultiblendFormulaRelatedData  globalFormulaRelatedData
                                                        , RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
                                                        , IDictionary<int, ExternalConstraint>        externalConstraintsById
                                                        , Dictionary<int, INutrient>          nutrientsById
                                                         )
   {
      // The timer spans both stages and is handed to InitializeConsumption, so its intermediate
      // results fall inside this measurement.
      using (StopWatchTimer timer = new StopWatchTimer(description: nameof(InitializeRecipeModelsPostProcessing), overrideCategory: NorrorelTrackCategory.Calculation))
      {
         // The check runs over the whole input before any filtering, so a single non-main formula
         // aborts the call and nothing is changed.
         if (mainFormulas.Any(x => !x.IsMainFormula))
         {
            throw new NotImplementedException(
               $"{nameof(InitializeRecipeModelsPostProcessing)} is invoked on formula that is not a main formula from within Multiblend.");
         }

         MultiblendForecastHelper multiblendForecastHelper = new MultiblendForecastHelper(recipeMultiblend
                                                                                        , forecastList);

         // The forecast helper decides which main recipe ids take part in post-processing for
         // currentDimensionId. Formulas whose RecipeId is not in this set are left alone and keep
         // their dirty flag.
         HashSet<int> recipeIdsThatParticipate = multiblendForecastHelper.GetMainRecipeIdsForPostProcessing(
                                                            currentDimensionId: currentDimensionId);

         // All three conditions must hold. An invalid main formula or one already prepared is
         // skipped, and its ModelPrepared4Post_Optimal flag is not cleared later.
         List<FormulaData> mainFormulasToInitialize = mainFormulas
                                                     .Where(x => recipeIdsThatParticipate.Contains(x.RecipeId)
                                                                 && x.IsValidMainFormula
                                                                 && x.InitializationPhase.IsDirty(FormulaInitializationPhase.ModelPrepared4Post_Optimal))
                                                     .ToList();

         // Works on the same filtered list that InitializeConsumption receives next, so both
         // stages see the same set of formulas.
         await InitializeRecipeModelsForOptimization(recipeMultiblend
                                                   , mainFormulasToInitialize
                                                   , formulasByTypedId
                                                   , globalFormulaRelatedData
                                                   , dimensionFormulaRelatedData);

         await InitializeConsumption(recipeMultiblend: recipeMultiblend
                                   , mainFormulasToInitialize: mainFormulasToInitialize
                                   , formulasByTypedId: formulasByTypedId
                                   , globalFormulaRelatedData: globalFormulaRelatedData
                                   , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                   , externalConstraintsById: externalConstraintsById
                                   , nutrientsById: nutrientsById
                                   , timer: timer);
      }
   }

   /// <summary>
   /// Recomputes amounts, evaporation, production properties, visual amounts and rounded weights
   /// for the given main formulas. It finally clears ModelPrepared4Post_Optimal on each one. If any
   /// awaited step throws, the flag stays dirty, so a later call repeats the work for those
   /// formulas.
   /// </summary>
   private async Task InitializeConsumption(RecipeMultiblend recipeMultiblend
                                          , List<FormulaData> mainFormulasToInitialize
                                          , IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId
                                          , RecipeMultiblendFormulaRelatedData globalFormulaRelatedData
                                          , RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
                                          , IDictionary<int, ExternalConstraint> externalConstraintsById
                                          , Dictionary<int, INutrient>           nutrientsById
                                          , StopWatchTimer                       timer)
   {
      // With an empty list the method returns before any flag is touched.
      if (mainFormulasToInitialize.Any() == false)
      {
         return;
      }

      // Collects every recipe reachable in the material tree of each main formula that has
      // included recipes. Distinct keeps a recipe used by two main formulas from appearing twice.
      // The query is deferred, so it is evaluated when the loop below enumerates it.
      IEnumerable<FormulaData> includedRecipes = mainFormulasToInitialize.Where(mainFormula => mainFormula.HasIncludedRecipes)
                                                                        .SelectMany(mainFormula => dimensionFormulaRelatedData
                                                                                         .MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId)
                                                                                         .GetMaterialTypedIds()
                                                                                         .Where(typedId => typedId.IsRecipe()))
                                                                        .Distinct()
                                                                        .Select(typedId => formulasByTypedId.GetValueForKey(typedId));

      // A zero evaporation factor on a main formula or an included recipe is replaced by 1, and
      // non-zero factors are kept. For example, 0 becomes 1 while 0.9 stays 0.9. This happens
      // before absolute amounts and SetEvaporationFactor run.
      foreach (FormulaData includedRecipe in mainFormulasToInitialize.Concat(includedRecipes))
      {
         if (includedRecipe.Model.EvaporationFactor == 0d)
         {
            includedRecipe.Model.EvaporationFactor = 1d;
         }
      }

      // Absolute amounts are computed for the main formulas before SetEvaporationFactor runs on
      // each of them below.
      await _formulaDataCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(mainFormulasToInitialize
                                                                                  , dimensionFormulaRelatedData
                                                                                  , formulasByTypedId);

      foreach (FormulaData formula in mainFormulasToInitialize)
      {
         await SetEvaporationFactor(entity: recipeMultiblend
                                  , currentFormula: formula
                                  , globalFormulaRelatedData: globalFormulaRelatedData
                                  , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                  , formulasByTypedId: formulasByTypedId
                                  , nutrientsById: nutrientsById);
      }

      // Production properties are applied after amounts and evaporation have been set for every
      // formula in the list.
      await ApplyProductionProperties(mainFormulasToInitialize
                                    , globalFormulaRelatedData
                                    , dimensionFormulaRelatedData
                                    , formulasByTypedId);

      timer.IntermediateResult($"Before {nameof(FormulaDataVisualizeDataHelper.VisualizeAllData)}");
      // Only visual amounts are calculated here. Analysis display values, nutrient constraints and
      // reference values are switched off, unlike the corresponding call in
      // InitializeRecipeModels.
      await new FormulaDataVisualizeDataHelper(_businessServices).VisualizeAllData(entity: recipeMultiblend
                                                                                 , mainFormulas: mainFormulasToInitialize
                                                                                 , multiblendFormulaCache: globalFormulaRelatedData.MultiblendFormulaCache
                                                                                 , formulaRelatedData: dimensionFormulaRelatedData
                                                                                 , formulasByTypedId: formulasByTypedId
                                                                                 , externalConstraintsById: externalConstraintsById
                                                                                 , calculateAnalysisDisplayValues: false
                                                                                 , calculateVisualAmounts: true
                                                                                 , calculateVisualNutrientConstraints: false
                                                                                 , calculateVisualReferenceValues: false);
      timer.IntermediateResult($"After {nameof(FormulaDataVisualizeDataHelper.VisualizeAllData)}");


      // Each formula serves as both the main formula and the formula for its production-properties
      // helper, so rounded weights are worked out on the main level only.
      foreach (FormulaData formula in mainFormulasToInitialize)
      {
         FormulaDataCalculateProductionPropertiesHelper calculateProductionPropertiesHelper = new FormulaDataCalculateProductionPropertiesHelper(mainFormula: formula
                                                                                                                                               , formula: formula
                                                                                                                                               , globalFormulaRelatedData: globalFormulaRelatedData
                                                                                                                                               , visualValuesHelper: _visualValuesHelper);
         await calculateProductionPropertiesHelper.CalculateRoundedWeights();
      }

      // Clearing the flag last means a formula counts as prepared only once every earlier step has
      // completed.
      mainFormulasToInitialize.ForEach(x => x.InitializationPhase.ClearDirty(FormulaInitializationPhase.ModelPrepared4Post_Optimal));
   }

   /// <summary>
   /// Fully initializes the recipe models of the dirty, valid main formulas. When
   /// entityFullyInitialized is true, the whole preparation block is skipped. Production
   /// properties, visual data, rounded weights and analysis are still recomputed, and
   /// RecipeModelsInitialized is cleared at the end.
   /// </summary>
   public async Task InitializeRecipeModels(RecipeMultiblend recipeMultiblend
                                          , IEnumerable<FormulaData> mainFormulas
                                         
                                          , IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId
                                          , RecipeMultiblendFormulaRelatedData globalFormulaRelatedData
                                          , RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
                                          , IDictionary<int, ExternalConstraint> externalConstraintsById
                                          , Dictionary<int, INutrient>           nutrientsById
                                          , bool entityFullyInitialized = false)
   {
      using (StopWatchTimer timer = new StopWatchTimer(description: nameof(InitializeRecipeModels), overrideCategory: NorrorelTrackCategory.Calculation))
      {
         // Like the post-processing entry point, any non-main formula in the input throws before
         // any work is done.
         if (mainFormulas.Any(x => !x.IsMainFormula))
         {
            throw new NotImplementedException(
               $"{nameof(InitializeRecipeModels)} is invoked on formula that is not a main formula from within Multiblend.");
         }

         // Only valid main formulas whose RecipeModelsInitialized phase is dirty are processed.
         // The others keep their current state and flags.
         List<FormulaData> mainFormulasToInitialize = mainFormulas.Where(x => 
                                                                              x.IsValidMainFormula && 
                                                                              x.InitializationPhase.IsDirty(FormulaInitializationPhase.RecipeModelsInitialized))
                                                                  .ToList();
         if (mainFormulasToInitialize.Any())
         {
            if (!entityFullyInitialized)
            {
               // Finds the distinct recipes included in each main formula's material tree. The
               // query is deferred: it is evaluated when formulasToInitialize is built and again
               // when it is passed to ConvertAmountToAmountRecipe.
               IEnumerable<FormulaData> includedRecipes = mainFormulasToInitialize.Where(mainFormula => mainFormula.HasIncludedRecipes)
                                                                                  .SelectMany(mainFormula => dimensionFormulaRelatedData
                                                                                                   .MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId)
                                                                                                   .GetMaterialTypedIds()
                                                                                                   .Where(typedId => typedId.IsRecipe()))
                                                                                  .Distinct()
                                                                                  .Select(typedId => formulasByTypedId.GetValueForKey(typedId));

               // Materializes main formulas followed by their included recipes. Included recipes
               // get the currency, display, cleanup, cost and material-check steps along with the
               // main formulas.
               List<FormulaData> formulasToInitialize = mainFormulasToInitialize.Concat(includedRecipes)
                                                                               .ToList();

               // A zero evaporation factor becomes 1 before any amount or evaporation calculation,
               // and non-zero factors are left unchanged.
               foreach (FormulaData includedRecipe in formulasToInitialize)
               {
                  if (includedRecipe.Model.EvaporationFactor == 0d)
                  {
                     includedRecipe.Model.EvaporationFactor = 1d;
                  }
               }

               // Sets currency and composition display type on main formulas and included recipes
               // alike.
               await PreInitializeFormulas(formulasToInitialize, _businessServices);
               // On main formulas only, recipe-variant material constraint types are renamed to
               // their plain counterparts, such as AmountRecipe to Amount.
               ConvertAmountRecipeToAmount(mainFormulasToInitialize);

               // For each main formula, missing ingredients are added to the compositions first.
               // The ingredient cache is then built, so it sees the completed compositions.
               foreach (FormulaData formula in mainFormulasToInitialize)
               {
                  AddMissingMaterialsToComposition(mainFormula: formula
                                                 , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                                 , formulasByTypedId: formulasByTypedId);
                  await EnsureIngredientCache(recipeMultiblend: recipeMultiblend
                                            , mainFormula: formula
                                            , globalFormulaRelatedData: globalFormulaRelatedData
                                            , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                            , formulasByTypedId: formulasByTypedId
                                            , nutrientsById: nutrientsById);
               }

               // Included recipes receive the opposite renaming, from plain constraint types to
               // their recipe variants, such as Amount to AmountRecipe.
               ConvertAmountToAmountRecipe(includedRecipes);

               // Reference nutrient and external constraints are cleaned on main formulas and
               // included recipes. Unused materials are cleaned only through the main formulas and
               // their material trees.
               CleanupReferenceNutrientConstraints(formulasToInitialize);
               CleanupReferenceExternalConstraints(formulasToInitialize);
               CleanupUnusedMaterials(mainFormulasToInitialize
                                    , dimensionFormulaRelatedData
                                    , formulasByTypedId);

               // Visual cost fields are set for every formula in the list, including included
               // recipes.
               await VisualizeCosts(formulasToInitialize);

               // Absolute amounts come after cleanup, so materials removed as unused are not part
               // of the calculation.
               await _formulaDataCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(mainFormulasToInitialize
                                                                                           , dimensionFormulaRelatedData
                                                                                           , formulasByTypedId);
               
               // Evaporation is set per main formula once the absolute amounts exist.
               foreach (FormulaData formula in mainFormulasToInitialize)
               {
                  await SetEvaporationFactor(entity: recipeMultiblend
                                           , currentFormula: formula
                                           , globalFormulaRelatedData: globalFormulaRelatedData
                                           , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                           , formulasByTypedId: formulasByTypedId
                                           , nutrientsById: nutrientsById);
               }

               // Material validity is checked on main formulas and included recipes after all
               // composition changes are done.
               CheckValidMaterials(formulasToInitialize);
            }

            // From here on, the steps run whether or not the preparation block was skipped.
            await ApplyProductionProperties(mainFormulasToInitialize
                                          , globalFormulaRelatedData
                                          , dimensionFormulaRelatedData
                                          , formulasByTypedId);

            timer.IntermediateResult($"Before {nameof(FormulaDataVisualizeDataHelper.VisualizeAllData)}");
            // Unlike post-processing, this call also calculates visual nutrient constraints and
            // reference values.
            await new FormulaDataVisualizeDataHelper(_businessServices).VisualizeAllData(entity: recipeMultiblend
                                                                                       , mainFormulas: mainFormulasToInitialize
                                                                                       , multiblendFormulaCache: globalFormulaRelatedData.MultiblendFormulaCache
                                                                                       , formulaRelatedData: dimensionFormulaRelatedData
                                                                                       , formulasByTypedId: formulasByTypedId
                                                                                       , externalConstraintsById: externalConstraintsById
                                                                                       , calculateAnalysisDisplayValues: false
                                                                                       , calculateVisualAmounts: true
                                                                                       , calculateVisualNutrientConstraints: true
                                                                                       , calculateVisualReferenceValues: true);
            timer.IntermediateResult($"After {nameof(FormulaDataVisualizeDataHelper.VisualizeAllData)}");


            // Rounded weights are computed per main formula, with that formula acting as its own
            // main formula.
            foreach (FormulaData formula in mainFormulasToInitialize)
            {
               FormulaDataCalculateProductionPropertiesHelper calculateProductionPropertiesHelper = new FormulaDataCalculateProductionPropertiesHelper(mainFormula: formula
                                                                                                                                                     , formula: formula
                                                                                                                                                     , globalFormulaRelatedData: globalFormulaRelatedData
                                                                                                                                                     , visualValuesHelper: _visualValuesHelper);
               await calculateProductionPropertiesHelper.CalculateRoundedWeights();
            }

            timer.IntermediateResult($"Before {nameof(CalculateAnalysis)}");
            // The analysis is calculated from the compositions, not taken from historical analyses.
            await CalculateAnalysis(recipeMultiblend: recipeMultiblend
                                  , mainFormulas: mainFormulasToInitialize
                                  , globalFormulaRelatedData: globalFormulaRelatedData
                                  , dimensionFormulaRelatedData: dimensionFormulaRelatedData
                                  , formulasByTypedId: formulasByTypedId
                                  , nutrientsById: nutrientsById
                                  , useHistoricalAnalysis: false);
            timer.IntermediateResult($"After {nameof(CalculateAnalysis)}");
            // The flag is cleared only after the analysis has finished. If an earlier step throws,
            // the formulas stay dirty and are processed again on the next call.
            mainFormulasToInitialize.ForEach(x => x.InitializationPhase.ClearDirty(FormulaInitializationPhase.RecipeModelsInitialized));
         }
      }
   }

   /// <summary>
   /// Stamps every formula with the working data set's composition display type. The override takes
   /// precedence over the default name, so a non-null override is used even when the default is
   /// set. It also ensures nutrient and material cost constraints use the working data set's
   /// currency.
   /// </summary>
   public static async Task PreInitializeFormulas(List<FormulaData>                  formulas
                                                 ,IBestmixSharedBusinessServices     businessServices)
   {
      WorkingDataSet workingDataSet = businessServices.WorkingDataSet;
      string compositionDisplayTypeName = workingDataSet.CompositionDisplayTypeNameOverride ?? workingDataSet.CompositionDisplayTypeName;

      // One unit converter and one pair of helpers are built once and reused for every formula in
      // the list.
      UnitConverter.UnitConverter unitConverter = await Calculation.UnitConverterFactory.BuildUnitConverter(businessServices);

      FormulaCalculateVisualNutrientCostConstraintsHelper calculateVisualNutrientCostConstraintsHelper = new FormulaCalculateVisualNutrientCostConstraintsHelper(businessServices);
      FormulaCalculateVisualMaterialCostConstraintsHelper calculateVisualMaterialCostConstraintsHelper = new FormulaCalculateVisualMaterialCostConstraintsHelper(businessServices);
      foreach (FormulaData formula in formulas)
      {
         calculateVisualNutrientCostConstraintsHelper.EnsureCurrencyFromWorkingDataset(formula
                                                                                     , unitConverter);
         calculateVisualMaterialCostConstraintsHelper.EnsureCurrencyFromWorkingDataset(formula
                                                                                     , unitConverter);
         formula.Model.CompositionDisplayTypeName = compositionDisplayTypeName;
      }
   }

   /// <summary>
   /// Applies the per-formula renaming to each main formula in turn.
   /// </summary>
   private static void ConvertAmountRecipeToAmount(List<FormulaData> mainFormulas)
   {
      foreach (FormulaData fd in mainFormulas)
      {
         ConvertAmountRecipeToAmount(fd);
      }
   }

   /// <summary>
   /// Maps each of the four recipe constraint types to its plain counterpart, for example
   /// AmountDMRecipe to AmountDM. Names matching none of the four are left unchanged. Running it
   /// twice has no further effect.
   /// </summary>
   private static void ConvertAmountRecipeToAmount(FormulaData mainFormula)
   {
      foreach (MaterialConstraint mc in mainFormula.MaterialConstraints)
      {
         if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDM.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRef.Name;
         }
      }
   }

   /// <summary>
   /// Applies the renaming to recipe variants to the constraints of each formula in the sequence.
   /// </summary>
   private static void ConvertAmountToAmountRecipe(IEnumerable<FormulaData> formulas)
   {
      foreach(var fd in formulas)
      {
         ConvertAmountToAmountRecipe(fd.MaterialConstraints);
      }
   }
   /// <summary>
   /// Inverse of ConvertAmountRecipeToAmount for the same four pairs, such as AmountRef to
   /// AmountRefRecipe. Other constraint types are left unchanged.
   /// </summary>
   public static void ConvertAmountToAmountRecipe(MaterialConstraintCollection materialConstraints)
   {
      foreach (MaterialConstraint mc in materialConstraints)
      {
         if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name;
         }
         else if (mc.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
         {
            mc.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name;
         }
      }
   }


   /// <summary>
   /// Only for material trees built from constraints, this adds every ingredient node that is
   /// missing from the composition of the formula owning that node's parent. Such an ingredient is
   /// added with a percentage amount base and as not concentrate. Recipe nodes themselves are never
   /// added.
   /// </summary>
   private static void AddMissingMaterialsToComposition(FormulaData                          mainFormula
                                                      , RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData
                                                      , IDictionary<NorrorelTypedId, FormulaData>      formulasByTypedId)
   {
      MaterialTree materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[mainFormula.Model.TypedId];
      if (materialTree.IsBuiltFromConstraints)
      {
         FormulaData currentFormula = mainFormula;
         // Parent node id 0 stands for the root, so the main formula is the starting owner. The
         // owning formula is looked up again only when the parent id changes from the previous
         // node.
         int parentNodeIdOfCurrentFormula = 0;
         foreach (NorrorelTreeNode node in materialTree.TreeNodesWithoutRoot)
         {
            NorrorelTypedId currentTypedId = materialTree.GetTypedIdForNodeId(node.NodeId, false);
            // Example: node A under the root is added to the main formula if it is an ingredient.
            // Node B under recipe node R switches currentFormula to R's formula, and B is added
            // there if missing. A later node under the root switches back to the main formula.
            if (node.ParentNodeId != parentNodeIdOfCurrentFormula)
            {
               if (node.ParentNodeId == 0)
               {
                  currentFormula = mainFormula;
               }
               else
               {
                  currentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, materialTree, formulasByTypedId);
               }
               parentNodeIdOfCurrentFormula = node.ParentNodeId;
            }

            // The Find check skips ingredients already present, so repeated calls do not add
            // duplicates.
            if (currentTypedId.IsIngredient() && currentFormula.Composition.Find(currentTypedId) == null)
            {
               currentFormula.Composition.Add(new CompositionValue(currentTypedId.DomainTypeName, currentTypedId.Id, false)
                                              {
                                                 AmountBaseName = BestmixAmountBase.Percentage.Name
                                                ,IsConcentrate = false
                                              });
            }
         }
      }
   }

   /// <summary>
   /// Sets visual added cost, production cost, margin and overlay price on each formula, scaling
   /// the stored values by a factor computed per currency.
   /// </summary>
   private async Task VisualizeCosts(List<FormulaData> formulas)
   {
      UnitConverterPrice unitPriceConverter0 = await Calculation.UnitConverterFactory.BuildUnitPriceConverter(_businessServices);

      // The default price converter turns one base unit into the unit system, and the result is
      // rounded to a whole number. For example, 999.6 becomes 1000. If the conversion returns
      // null, reading Value throws.
      double? priceInBaseUnitOfPriceTotal0 = unitPriceConverter0.ConvertValueFromBaseToUnitSystem(1d);
      priceInBaseUnitOfPriceTotal0 = Math.Round(priceInBaseUnitOfPriceTotal0!.Value, 0);

      // Grouping by CurrencyId builds one price converter per distinct currency instead of one per
      // formula.
      foreach (var formulasByCurrency in formulas.GroupBy(x => x.CurrencyId))
      {
         UnitConverterPrice unitPriceConverter2 = await Calculation.UnitConverterFactory.BuildUnitPriceConverter(_businessServices, overrideCurrencyId: formulasByCurrency.Key);

         // The rounded value is converted back to base using this currency's converter. If that
         // converter turns 1000 into 0.5, a formula with AddedCost 20 gets VisualAddedCost 10.
         double? priceInBaseUnitOfPriceTotal2 = unitPriceConverter2.ConvertValueFromUnitSystemToBase(priceInBaseUnitOfPriceTotal0);
         foreach (FormulaData formula in formulasByCurrency)
         {
            // The same factor scales all four cost fields of every formula in this currency group.
            formula.VisualAddedCost = formula.AddedCost * priceInBaseUnitOfPriceTotal2;
            formula.VisualProductionCost = formula.ProductionCost * priceInBaseUnitOfPriceTotal2;
            formula.VisualMargin = formula.Margin * priceInBaseUnitOfPriceTotal2;
            formula.VisualOverlayPrice = formula.OverlayPrice * priceInBaseUnitOfPriceTotal2;
         }
      }
   }

   #endregion

}
