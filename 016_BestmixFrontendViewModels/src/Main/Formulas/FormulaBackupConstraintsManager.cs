/*
 * Keeps a snapshot of a formula's constraint collections so that ResetMaterialConstraints can
 * later put them back on the live formula. The snapshot comes either from cloning a live Formula
 * (Recipe or Ration) or from database row models in OpenRecipeResult or OpenRationResult. In the
 * database case, the JSON for each collection is taken from the formula row or the dimension row,
 * chosen by the dimension's composition and analysis flags. Included sub-formulas are stored as
 * FormulaDatabaseData keyed by Id. On reset, the save flags decide which groups are restored, and
 * restored sub-formula constraints are re-pointed at cloned sub-recipes.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// A snapshot is taken only at construction. UpdateIncludedSubRecipesData is the only member
    /// that changes it afterwards, so a reset returns to that captured state.
    /// </summary>
    public class FormulaBackupConstraintsManager
    {
        /// <summary>
        /// Backup collections filled by the constructors and read by the Reset methods. Recipe-only
        /// and ration-only fields stay null when the snapshot was taken from the other kind of
        /// formula.
        /// </summary>
        private MaterialConstraintCollection? _materialConstraints;
        private ConsolidatedMaterialConstraintCollection? _consolidatedMaterialConstraints;
        private InternalMaterialConstraintCollection? _internalMaterialConstraints;
        private ExternalMaterialConstraintCollection? _externalMaterialConstraints;
        private MainMaterialConstraintCollection? _mainMaterialConstraints;
        private ConcentrateRatioConstraintCollection? _concentrateRatioConstraints;
        private SwingMaterialDeviationCollection? _swingMaterialDeviations;
        private SwingNutrientDeviationCollection? _swingNutrientDeviations;
        private SwingExternalMaterialDeviationCollection? _swingExternalMaterialDeviations;
        private GeneralConstraintCollection? _generalConstraints;
        private NutrientConstraintCollection? _nutrientConstraints;
        private NutrientConstraintCollection? _basisNutrientConstraints;
        private NutrientConstraintCollection? _concentrateNutrientConstraints;
        private MaterialInfoCollection? _materialInfos;
        /// <summary>
        /// Backup data per included sub-formula, keyed by the sub-formula's Id.
        /// ResetSubFormulaConstraints and ResetProductionMinimumAndStepValue look entries up by
        /// that Id.
        /// </summary>
        private Dictionary<int, FormulaDatabaseData>? _includedSubRecipesData = new Dictionary<int, FormulaDatabaseData>();
        private NutrientCostConstraintCollection? _nutrientCostConstraints;
        private MaterialCostConstraintCollection? _materialCostConstraints;
        private NutrientDeviationCollection? _nutrientDeviations;

        /// <summary>
        /// Leaves every backup collection null and the sub-formula dictionary empty. The Reset
        /// methods dereference these fields with !, so they rely on one of the filling constructors
        /// having been used.
        /// </summary>
        public FormulaBackupConstraintsManager() { }

        /// <summary>
        /// Snapshots a live formula by cloning each collection, so later edits to the formula do
        /// not reach the backup.
        /// </summary>
        public FormulaBackupConstraintsManager(Formula formula)
        {
            _materialConstraints = formula.MaterialConstraints.Clone();
            _consolidatedMaterialConstraints = formula.ConsolidatedMaterialConstraints.Clone();
            _internalMaterialConstraints = formula.InternalMaterialConstraints.Clone();
            _externalMaterialConstraints = formula.ExternalMaterialConstraints.Clone();
            _mainMaterialConstraints = formula.MainMaterialConstraints.Clone();

            // Recipe-only collections: concentrate ratios, the three swing deviation sets and the
            // cost constraint values.
            if (formula is Recipe recipe)
            {
                _concentrateRatioConstraints = recipe.ConcentrateRatioConstraints.Clone();
                _swingMaterialDeviations = recipe.SwingMaterialDeviations.Clone();
                _swingNutrientDeviations = recipe.SwingNutrientDeviations.Clone();
                _swingExternalMaterialDeviations = recipe.SwingExternalMaterialDeviations.Clone();
                _nutrientCostConstraints = recipe.NutrientCostConstraintValues.Clone();
                _materialCostConstraints = recipe.MaterialCostConstraintValues.Clone();
                _nutrientDeviations = recipe.NutrientDeviationValues.Clone();
            }


            // Ration-only collections. The basis and concentrate nutrient constraints are read
            // through the Formula type but are only kept for rations, matching
            // ResetRationMaterialConstraints.
            if (formula is Ration ration)
            {
                _generalConstraints = ration.GeneralConstraints.Clone();
                _basisNutrientConstraints = formula.BasisNutrientConstraints.Clone();
                _concentrateNutrientConstraints = formula.ConcentrateNutrientConstraints.Clone();
            }

            _nutrientConstraints = formula.NutrientConstraints.Clone();
            _materialInfos = formula.MaterialInfos.Clone();

            // Dictionary.Add throws if two included sub-formulas share an Id.
            foreach (var recipeBase in formula.IncludedSubFormulas)
            {
                _includedSubRecipesData.Add(recipeBase.Id, new FormulaDatabaseData(recipeBase));
            }
        }

        /// <summary>
        /// Builds the snapshot from recipe rows read from the database, without a live Formula.
        /// </summary>
        public FormulaBackupConstraintsManager(OpenRecipeResult openRecipeResult)
        {
            var recipeRowData = openRecipeResult.RecipeRowModels;
            // Single throws unless exactly one row has the main recipe's Id.
            var mainRecipeData = recipeRowData.Single(x => x.Id == openRecipeResult.MainRecipeId);
            // SingleOrDefault gives null when the main recipe has no dimension row, and it throws
            // if there are several. With null, every dimension JSON argument below becomes null.
            var mainRecipeDimensionRow = openRecipeResult.RecipeDimensionRowModels.SingleOrDefault(x => x.FormulaId == mainRecipeData.Id);
            var dimension = openRecipeResult.Dimension;
            // The property pattern is false when there is no dimension, so formula-level JSON is
            // used in that case.
            var useDimensionMaterialConstraints = dimension is { UseDimensionCompositionConstraints: true };
            var useDimensionNutrientConstraints = dimension is { UseDimensionAnalysisConstraints: true };

            // The main recipe's shared and recipe-specific collections are hydrated first. Every
            // other recipe row then becomes sub-formula backup data.
            HydrateFormulaCollections(
                    useDimensionMaterialConstraints,
                    useDimensionNutrientConstraints,
                    mainRecipeData,
                    mainRecipeDimensionRow?.MaterialConstraintsJson,
                    mainRecipeDimensionRow?.ConsolidatedMaterialConstraintsJson,
                    mainRecipeDimensionRow?.MaterialInternalConstraintsJson,
                    mainRecipeDimensionRow?.MaterialExternalConstraintsJson,
                    mainRecipeDimensionRow?.MainMaterialConstraintsJson,
                    mainRecipeDimensionRow?.NutrientConstraintsJson);

            HydrateRecipeCollections(
                useDimensionMaterialConstraints,
                useDimensionNutrientConstraints,
                mainRecipeData,
                mainRecipeDimensionRow?.ConcentrateRatioConstraintsJson,
                mainRecipeDimensionRow?.SwingDeviationsJson);

            HydrateSubFormulaCollections(
                recipeRowData.Where(x => x != mainRecipeData),
                openRecipeResult.ProductRowModels,
                openRecipeResult.RecipeDimensionRowModels,
                dimension);
        }

        /// <summary>
        /// Same flow as the recipe constructor, but for a single ration row with the
        /// ration-specific collections.
        /// </summary>
        public FormulaBackupConstraintsManager(OpenRationResult openRationResult)
        {
            // Starts from a fresh empty dictionary before sub-formulas are added.
            _includedSubRecipesData = [];

            var rationRowData = openRationResult.RationRowModel;
            var dimensionRow = openRationResult.RationDimensionRowModel;
            var dimension = openRationResult.Dimension;
            // A missing dimension turns both flags off, so only formula-level JSON is used.
            var useDimensionMaterialConstraints = dimension?.UseDimensionCompositionConstraints ?? false;
            var useDimensionNutrientConstraints = dimension?.UseDimensionAnalysisConstraints ?? false;

            HydrateFormulaCollections(
                useDimensionMaterialConstraints,
                useDimensionNutrientConstraints,
                rationRowData,
                dimensionRow?.MaterialConstraintsJson,
                dimensionRow?.ConsolidatedMaterialConstraintsJson,
                dimensionRow?.MaterialInternalConstraintsJson,
                dimensionRow?.MaterialExternalConstraintsJson,
                dimensionRow?.MainMaterialConstraintsJson,
                dimensionRow?.NutrientConstraintsJson);

            HydrateRationCollections(
                useDimensionMaterialConstraints,
                useDimensionNutrientConstraints,
                rationRowData,
                dimensionRow?.GeneralConstraintsJson,
                dimensionRow?.BasisNutrientConstraintsJson,
                dimensionRow?.ConcentrateNutrientConstraintsJson);

            // Unlike the recipe case, all recipe rows here are sub-recipes, because the main
            // formula is the ration row.
            HydrateSubFormulaCollections(
                openRationResult.RecipeRowModels,
                openRationResult.ProductRowModels,
                openRationResult.RecipeDimensionRowModels,
                dimension);
        }

        /// <summary>
        /// The indexer adds the entry or replaces an existing one for that Id. This lets a
        /// sub-formula's backup be refreshed after the snapshot was taken.
        /// </summary>
        public void UpdateIncludedSubRecipesData(RecipeBase includedSubFormula)
        {
            _includedSubRecipesData[includedSubFormula.Id] = new FormulaDatabaseData(includedSubFormula);
        }

        /// <summary>
        /// Passes the formula-level JSON, the dimension-level JSON (null when there is no dimension
        /// row) and the flag that picks between them to FormulaDatabaseData.HydrateCollection.
        /// </summary>
        private T HydrateCollection<T, U>(string formulaConstraintsJson, string? formulaDimensionConstraintsJson, bool useDimensionConstraints)
            where T : BlobValueCollection<U>, new()
            where U : BlobValue, new()
        {
            return FormulaDatabaseData.HydrateCollection<T, U>(formulaConstraintsJson, formulaDimensionConstraintsJson, useDimensionConstraints);
        }

        /// <summary>
        /// Hydrates only the deviation sets that the flags will need. The side not needed comes
        /// back null.
        /// </summary>
        private (SwingDeviations? FormulaDeviation, SwingDeviations? DimensionDeviation) HydrateSwingDeviations(
            string? formulaDeviationsJson,
            string? dimensionDeviationsJson,
            bool useDimensionMaterialConstraints,
            bool useDimensionNutrientConstraints)
        {
            SwingDeviations Hydrate(string? swingDeviationsJson)
            {
                // Missing JSON yields an empty SwingDeviations rather than null, so the callers' !
                // dereferences hold.
                return swingDeviationsJson == null
                    ? new SwingDeviations()
                    : swingDeviationsJson.FromJson<SwingDeviations>();
            }

            SwingDeviations? formulaDeviations = null;
            SwingDeviations? dimensionDeviations = null;

            // With both flags on, only dimension data is needed; with both off, only formula data.
            // Mixed flags need both, because material and nutrient deviations then come from
            // different sources.
            if (useDimensionMaterialConstraints & useDimensionNutrientConstraints)
            {
                dimensionDeviations = Hydrate(dimensionDeviationsJson);
            }
            else if (!useDimensionMaterialConstraints && !useDimensionNutrientConstraints)
            {
                formulaDeviations = Hydrate(formulaDeviationsJson);
            }
            else
            {
                dimensionDeviations = Hydrate(dimensionDeviationsJson);
                formulaDeviations = Hydrate(formulaDeviationsJson);
            }

            return (formulaDeviations, dimensionDeviations);
        }

        /// <summary>
        /// Restores the recipe-specific backups from row JSON. The concentrate ratios and swing
        /// deviations honour the dimension flags, while the cost constraints always come from the
        /// recipe row.
        /// </summary>
        private void HydrateRecipeCollections(
            bool useDimensionMaterialConstraints,
            bool useDimensionNutrientConstraints,
            RecipeRowModel recipeRowModel,
            string? concentrateRatioConstraintsJson,
            string? swingDeviationsJson)
        {
            // Concentrate ratio constraints follow the composition (material) flag, not the
            // analysis flag.
            _concentrateRatioConstraints = HydrateCollection<ConcentrateRatioConstraintCollection, ConcentrateRatioConstraint>(
                recipeRowModel.ConcentrateRatioConstraintsJson,
                concentrateRatioConstraintsJson,
                useDimensionMaterialConstraints);

            var (formulaDeviations, dimensionDeviations) = HydrateSwingDeviations(
                recipeRowModel.FormulaSwingDeviationsJson,
                swingDeviationsJson,
                useDimensionMaterialConstraints,
                useDimensionNutrientConstraints);

            // Each ! is backed by HydrateSwingDeviations. Example: material=true, nutrient=false
            // hydrates both sides. Material and external material deviations are then taken from
            // the dimension, and nutrient deviations from the formula.
            _swingMaterialDeviations = useDimensionMaterialConstraints
                ? dimensionDeviations!.MaterialDeviations
                : formulaDeviations!.MaterialDeviations;

            _swingNutrientDeviations = useDimensionNutrientConstraints
                ? dimensionDeviations!.NutrientDeviations
                : formulaDeviations!.NutrientDeviations;

            _swingExternalMaterialDeviations = useDimensionMaterialConstraints
                ? dimensionDeviations!.ExternalMaterialDeviations
                : formulaDeviations!.ExternalMaterialDeviations;

            // Cost constraints have no dimension variant. A null column gives an empty collection.
            _nutrientCostConstraints = recipeRowModel.NutrientCostConstraintsJson?.FromJson<NutrientCostConstraintCollection>() ??
                                       new NutrientCostConstraintCollection();

            _materialCostConstraints = recipeRowModel.MaterialCostConstraintsJson?.FromJson<MaterialCostConstraintCollection>() ??
                                       new MaterialCostConstraintCollection();
        }

        /// <summary>
        /// General constraints follow the material flag; basis and concentrate nutrient constraints
        /// follow the nutrient flag.
        /// </summary>
        private void HydrateRationCollections(
            bool useDimensionMaterialConstraints,
            bool useDimensionNutrientConstraints,
            RationRowModel rationRowModel,
            string? generalConstraintsJson,
            string? basisNutrientConstraintsJson,
            string? concentrateNutrientConstraintsJson)
        {
            _generalConstraints = HydrateCollection<GeneralConstraintCollection, GeneralConstraint>(
                rationRowModel.FormulaGeneralConstraintsJson,
                generalConstraintsJson,
                useDimensionMaterialConstraints);

            _basisNutrientConstraints = HydrateCollection<NutrientConstraintCollection, NutrientConstraint>(
                rationRowModel.FormulaBasisNutrientConstraintsJson,
                basisNutrientConstraintsJson,
                useDimensionNutrientConstraints);

            _concentrateNutrientConstraints = HydrateCollection<NutrientConstraintCollection, NutrientConstraint>(
                rationRowModel.FormulaConcentrateNutrientConstraintsJson,
                concentrateNutrientConstraintsJson,
                useDimensionNutrientConstraints);
        }

        /// <summary>
        /// Restores the collections shared by recipes and rations. The five material-type
        /// collections use the composition flag, and the nutrient constraints use the analysis
        /// flag.
        /// </summary>
        private void HydrateFormulaCollections(
            bool useDimensionMaterialConstraints,
            bool useDimensionNutrientConstraints,
            FormulaRowModel formulaRowModel,
            string? materialConstraintsJson,
            string? consolidatedMaterialConstraintsJson,
            string? materialInternalConstraintsJson,
            string? materialExternalConstraintsJson,
            string? mainMaterialConstraintsJson,
            string? nutrientConstraintsJson)
        {
            _materialConstraints = HydrateCollection<MaterialConstraintCollection, MaterialConstraint>(
                formulaRowModel.FormulaMaterialConstraintsJson,
                materialConstraintsJson,
                useDimensionMaterialConstraints);

            _consolidatedMaterialConstraints = HydrateCollection<ConsolidatedMaterialConstraintCollection, ConsolidatedMaterialConstraint>(
                formulaRowModel.FormulaConsolidatedMaterialConstraintsJson,
                consolidatedMaterialConstraintsJson,
                useDimensionMaterialConstraints);

            _internalMaterialConstraints = HydrateCollection<InternalMaterialConstraintCollection, InternalMaterialConstraint>(
                formulaRowModel.FormulaMaterialInternalConstraintsJson,
                materialInternalConstraintsJson,
                useDimensionMaterialConstraints);

            _externalMaterialConstraints = HydrateCollection<ExternalMaterialConstraintCollection, ExternalMaterialConstraint>(
                formulaRowModel.FormulaMaterialExternalConstraintsJson,
                materialExternalConstraintsJson,
                useDimensionMaterialConstraints);

            _mainMaterialConstraints = HydrateCollection<MainMaterialConstraintCollection, MainMaterialConstraint>(
                formulaRowModel.FormulaMainMaterialConstraintsJson,
                mainMaterialConstraintsJson,
                useDimensionMaterialConstraints);

            _nutrientConstraints = HydrateCollection<NutrientConstraintCollection, NutrientConstraint>(
                formulaRowModel.FormulaNutrientConstraintsJson,
                nutrientConstraintsJson,
                useDimensionNutrientConstraints);

            // Material infos exist only on the formula row. A null column gives an empty
            // collection, so the GetByDomainKey calls in ResetProductionMinimumAndStepValue have a
            // collection to search.
            _materialInfos = formulaRowModel.FormulaMaterialInfosJson != null
                ? formulaRowModel.FormulaMaterialInfosJson.FromJson<MaterialInfoCollection>()
                : new MaterialInfoCollection();
        }

        /// <summary>
        /// Turns each sub-recipe and product row into FormulaDatabaseData, together with its
        /// dimension row when one exists.
        /// </summary>
        private void HydrateSubFormulaCollections(
            IEnumerable<RecipeRowModel> recipes,
            List<ProductRowModel> products,
            List<RecipeDimensionRowModel> recipeDimensionRowModels,
            Dimension? dimension)
        {
            // OfType widens the recipe rows to FormulaRowModel so they can be concatenated with
            // the product rows into one sequence.
            var formulaRowModels = recipes.OfType<FormulaRowModel>().Concat(products);
            // ToDictionary throws if two dimension rows carry the same FormulaId.
            var recipeDimensionDict = recipeDimensionRowModels.ToDictionary(x => x.FormulaId);

            foreach (var formulaRowModel in formulaRowModels)
            {
                // Add throws if a row's Id is already in the dictionary, for example when a recipe
                // and a product share an Id.
                _includedSubRecipesData.Add(formulaRowModel.Id, new FormulaDatabaseData(formulaRowModel, recipeDimensionDict?.GetValueForKey(formulaRowModel.Id), dimension));
            }
        }

        /// <summary>
        /// Replaces the whole contents of a live collection with the backup items, in backup order.
        /// </summary>
        private void ResetConstraints<T>(BlobValueCollection<T> formulaConstraints, IEnumerable<T> backupConstraints)
            where T : BlobValue, new()
        {
            formulaConstraints.RemoveAll();
            formulaConstraints.AddRange(backupConstraints);
        }

        /// <summary>
        /// Restores the live formula from the snapshot. saveConstraints keeps the user's constraint
        /// edits, and saveSwing keeps the swing deviations. Results: (true,true) restores nothing,
        /// (true,false) restores only recipe swing deviations, (false,false) restores everything,
        /// and (false,true) is rejected.
        /// </summary>
        public void ResetMaterialConstraints(Formula mainFormula, bool saveConstraints, bool saveSwing)
        {
            // Keeping swing edits while discarding the main constraints is not allowed, so this
            // combination throws before anything is changed.
            if (!saveConstraints && saveSwing)
            {
                throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.DomainException, message: "Swing constraints cannot be saved while main constraints are not saved.");
            }
            
            // This runs before the ration step, so ResetRationMaterialConstraints works on the
            // restored MaterialConstraints.
            if (!saveConstraints)
            {
                ResetConstraints(mainFormula.MaterialConstraints, _materialConstraints!);
                ResetConstraints(mainFormula.ConsolidatedMaterialConstraints, _consolidatedMaterialConstraints!);
                ResetConstraints(mainFormula.InternalMaterialConstraints, _internalMaterialConstraints!);
                ResetConstraints(mainFormula.ExternalMaterialConstraints, _externalMaterialConstraints!);
                ResetConstraints(mainFormula.MainMaterialConstraints, _mainMaterialConstraints!);
                ResetConstraints(mainFormula.NutrientConstraints, _nutrientConstraints!);
                // Sub-formula constraints are reset after the main ones, and SyncIds then
                // re-points them at the live formula's cloned sub-recipes.
                ResetProductionMinimumAndStepValue(mainFormula, true);
                ResetSubFormulaConstraints(mainFormula);
            }

            // Called for every recipe, because the swing part still depends on saveSwing when
            // saveConstraints is true.
            if (mainFormula is Recipe recipe)
            {
                ResetRecipeMaterialConstraints(recipe, saveConstraints, saveSwing);
            }

            // Rations have no swing data, so nothing needs restoring when the constraints are
            // saved.
            if (mainFormula is Ration ration && !saveConstraints)
            {
                ResetRationMaterialConstraints(ration);
            }
        }

        /// <summary>
        /// Restores the recipe-only backups. Constraints and swing deviations are controlled by
        /// separate flags.
        /// </summary>
        private void ResetRecipeMaterialConstraints(Recipe recipe, bool saveConstraints, bool saveSwing)
        {
            if (!saveConstraints)
            {
                ResetConstraints(recipe.ConcentrateRatioConstraints, _concentrateRatioConstraints!);
                // Cost and swing collections are only reset when the live recipe has them, while
                // ConcentrateRatioConstraints is reset without a null check.
                if (recipe.NutrientCostConstraintValues != null) 
                    ResetConstraints(recipe.NutrientCostConstraintValues, _nutrientCostConstraints!);
                if (recipe.MaterialCostConstraintValues != null) 
                    ResetConstraints(recipe.MaterialCostConstraintValues, _materialCostConstraints!);
            }

            if (!saveSwing)
            {
                if (recipe.SwingMaterialDeviations != null)
                    ResetConstraints(recipe.SwingMaterialDeviations, _swingMaterialDeviations!);
                if (recipe.SwingNutrientDeviations != null)
                    ResetConstraints(recipe.SwingNutrientDeviations, _swingNutrientDeviations!);
                if (recipe.SwingExternalMaterialDeviations != null)
                    ResetConstraints(recipe.SwingExternalMaterialDeviations, _swingExternalMaterialDeviations!);
            }
        }

        /// <summary>
        /// Restores the ration-only collections. For a ration formulated as a concentrate, it then
        /// moves the backup's concentrate materials into the included concentrate recipe.
        /// </summary>
        private void ResetRationMaterialConstraints(Ration ration)
        {
            ResetConstraints(ration.GeneralConstraints, _generalConstraints!);
            ResetConstraints(ration.BasisNutrientConstraints, _basisNutrientConstraints!);
            ResetConstraints(ration.ConcentrateNutrientConstraints, _concentrateNutrientConstraints!);

            // The rest of this method applies only when the ration is formulated as a concentrate
            // and has an included concentrate sub-recipe.
            if (ration.FormulateAsConcentrate)
            {
                //get concentrate recipe
                var includeConcentrateRecipe = ration.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);

                if (includeConcentrateRecipe != null)
                {
                    // The backup's concentrate material constraints, which
                    // ResetMaterialConstraints has just put back on the ration.
                    var concentrateMaterials = _materialConstraints!.Where(x => x.IsConcentrate).ToList();

                    // If the backup already references the included concentrate recipe by Id, the
                    // ration keeps the restored list as it is. Otherwise the concentrate materials
                    // are moved out of the ration and into that recipe.
                    if (!concentrateMaterials.Any(x => x.Id == includeConcentrateRecipe.Id))
                    {
                        // Removes the concentrate materials from the ration. The join below then
                        // swaps each recipe-based one for the concentrate recipe's constraint
                        // whose CloneFromId equals its Id, so a recipe with Id 12 becomes the
                        // cloned constraint whose CloneFromId is 12.
                        ration.MaterialConstraints.RemoveRange(concentrateMaterials);

                        //add recipe from existing recipe constraints
                        concentrateMaterials.Where(mc => mc.IsRecipeBase)
                            .Join(includeConcentrateRecipe.MaterialConstraints.Where(cm => cm.IsRecipeBase),
                                material => (int?)material.Id,
                                clone => clone.CloneFromId,
                                (material, clone) => (material, clone))
                            .ToList()
                            .ForEach(x =>
                            {
                                // The list can be edited here because ToList materialised the join
                                // before ForEach ran.
                                concentrateMaterials.Remove(x.material);
                                concentrateMaterials.Add(x.clone);
                            });

                        // The adjusted list becomes the concentrate recipe's material constraints.
                        // The ration then gets one used AmountRecipe constraint on that recipe in
                        // their place.
                        ResetConstraints(includeConcentrateRecipe.MaterialConstraints, concentrateMaterials);

                        //add included recipe
                        ration.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Recipe.Name, includeConcentrateRecipe.Id, true)
                        {
                            Use = true,
                            ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Copies ProductionMinimum and StepValue back onto each live material info, matched by
        /// DomainKey, from the main backup or from this sub-formula's backup.
        /// </summary>
        private void ResetProductionMinimumAndStepValue(Formula formula, bool isMain)
        {
            foreach (var materialInfo in formula.MaterialInfos)
            {
                // A missing sub-formula entry or a missing material gives null. Both values are
                // then cleared, so materials added after the snapshot lose their minimum and step.
                var backupMaterialInfo = isMain
                    ? _materialInfos!.GetByDomainKey(materialInfo.DomainKey)
                    : _includedSubRecipesData!.GetValueForKey(formula.Id)?.MaterialInfos.GetByDomainKey(materialInfo.DomainKey);

                materialInfo.ProductionMinimum = backupMaterialInfo?.ProductionMinimum;
                materialInfo.StepValue = backupMaterialInfo?.StepValue;
            }
        }

        /// <summary>
        /// Restores material and main material constraints for each included sub-formula that has
        /// backup data. Sub-formulas without an entry are left untouched.
        /// </summary>
        private void ResetSubFormulaConstraints(Formula mainFormula)
        {
            foreach (var includedSubFormula in mainFormula.IncludedSubFormulas)
            {
                var backupData = _includedSubRecipesData!.GetValueForKey(includedSubFormula.Id);

                if (backupData != null)
                {
                    ResetConstraints(includedSubFormula.MaterialConstraints, backupData.MaterialConstraints);
                    ResetConstraints(includedSubFormula.MainMaterialConstraints, backupData.MainMaterialConstraints);

                    // Runs after the reset because the restored constraints may still name the
                    // original recipes rather than the clones now included in the main formula.
                    SyncIds(
                        mainFormula,
                        includedSubFormula.Composition,
                        includedSubFormula.MaterialConstraints,
                        includedSubFormula.MainMaterialConstraints);
                    
                    // isMain=false makes the lookup use this sub-formula's entry in the
                    // dictionary.
                    ResetProductionMinimumAndStepValue(includedSubFormula, false);
                }
            }
        }

        /// <summary>
        /// For each recipe-based composition entry of a sub-formula that matches a cloned included
        /// sub-formula (CloneFromId not 0), this re-points the sub-formula's constraints from the
        /// original recipe to the clone. Example: with clone Id 57 and CloneFromId 12, the material
        /// constraint keyed by recipe 12 gets Id 57, and main material constraints for that recipe
        /// get FormulaId 57.
        /// </summary>
        private void SyncIds(
            Formula mainFormula,
            CompositionValueCollection composition,
            MaterialConstraintCollection materialConstraints,
            MainMaterialConstraintCollection mainMaterialConstraints)
        {
            // Each collection is cloned and swapped in at most once. These flags record whether
            // that has happened.
            var clonedMaterialConstraints = false;
            var clonedMainMaterialConstraints = false;

            // The composition's typed id is matched against the typed id of the cloned included
            // sub-formula.
            composition.Where(x => x.IsRecipeBase)
                .Join(mainFormula.IncludedSubFormulas.Where(x => x.CloneFromId != 0),
                    x => x.MaterialTypedId,
                    y => y.GetTypedId(),
                    (x, y) => (x, y))
                .ForEach(x =>
                {
                    // A throwaway constraint built with the original recipe id, used only to form
                    // the domain key for the lookup.
                    var materialConstraint = new MaterialConstraint(x.x.MaterialTypeName, x.y.CloneFromId, x.x.IsConcentrate);

                    materialConstraint = materialConstraints.GetByDomainKey(materialConstraint.DomainKey);

                    // Constraints that already point at the clone are skipped.
                    if (materialConstraint != null && materialConstraint.Id != x.y.Id)
                    {
                        if (!clonedMaterialConstraints)
                        {
                            // Before the first edit, the collection's contents are replaced with
                            // clones. The edits then land on fresh objects rather than on the ones
                            // ResetConstraints filled from this manager's backup.
                            var backupMaterialConstraints = materialConstraints.Clone();
                            materialConstraints.RemoveAll();
                            materialConstraints.AddRange(backupMaterialConstraints);

                            clonedMaterialConstraints = true;

                            // After the swap, the constraint is looked up again so that the edit
                            // below hits the cloned instance. On later passes the lookup at the
                            // top already searches the swapped-in clones.
                            materialConstraint = materialConstraints.GetByDomainKey(materialConstraint.DomainKey);
                        }

                        // CloneFromId is set along with Id, keeping the link to the original
                        // recipe.
                        materialConstraint!.CloneFromId = x.y.CloneFromId;
                        materialConstraint.Id = x.y.Id;
                    }

                    // ToList fixes the matches before the loop, because the first pass replaces
                    // the contents of mainMaterialConstraints.
                    foreach (var foundMainMaterialConstraint in mainMaterialConstraints
                                 .Where(y => y.FormulaTypedId == x.x.MaterialTypedId && y.FormulaId != x.y.Id)
                                 .ToList())
                    {
                        var mainMaterialConstraint = foundMainMaterialConstraint;

                        // Same clone-once swap as for material constraints, here guarding the main
                        // material constraints.
                        if (!clonedMainMaterialConstraints)
                        {
                            var backupMainMaterialConstraints = mainMaterialConstraints.Clone();
                            mainMaterialConstraints.RemoveAll();
                            mainMaterialConstraints.AddRange(backupMainMaterialConstraints);

                            clonedMainMaterialConstraints = true;
                        }

                        // The found items may belong to the replaced set, so each is looked up
                        // again by domain key in the cloned set before FormulaId is set.
                        mainMaterialConstraint = mainMaterialConstraints.GetByDomainKey(mainMaterialConstraint.DomainKey);
                        // After this, the main material constraint refers to the cloned
                        // sub-recipe's Id.
                        mainMaterialConstraint!.FormulaId = x.y.Id;
                    }
                });
        }
    }
}
