using System;
using Norrorel.Framework;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeRowModel : RecipeBaseRowModel
    {
        /// <summary>
        /// Nullable and copied unchanged, so a null bound stays null on the recipe.
        /// </summary>
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTill { get; set; }
        public string FormulaIngredientOverlaysJson { get; set; }
        public string LoadingSheetCompositionByName { get; set; }
        /// <summary>
        /// The loading-sheet amounts, counts and print flags are nullable and passed through as is.
        /// Unlike the JSON columns, they get no default when null.
        /// </summary>
        public double? LoadingSheetAmountFed { get; set; }
        public double? LoadingSheetRefusal { get; set; }
        public int? LoadingSheetNumberOfAnimals { get; set; }
        public int? LoadingSheetNumberOfAnimalsFrom { get; set; }
        public int? LoadingSheetNumberOfAnimalsTill { get; set; }
        public int? LoadingSheetNumberOfAnimalsStep { get; set; }
        public double? LoadingSheetBatchWeight { get; set; }
        public double? LoadingSheetBatchWeightFrom { get; set; }
        public double? LoadingSheetBatchWeightTill { get; set; }
        public double? LoadingSheetBatchWeightStep { get; set; }
        public bool? LoadingSheetPrintAmounts { get; set; }
        public bool? LoadingSheetPrintAccumulatedAmounts { get; set; }
        public bool? LoadingSheetPrintTotals { get; set; }
        public string CompositionStateName { get; set; }
        public string CompositionStateIncName { get; set; }
        public string FormulaReferenceValuesOnTopJson { get; set; }
        public string ReferencePricesOnTopJson { get; set; }
        public int? ActiveProductProductMasterId { get; set; }
        public int? ReferenceActiveProductProductMasterId { get; set; }
        public string FeedingRateTypeName { get; set; }
        public double? FeedingRateValue { get; set; }
        public string CalculatedMinMaxNutrientConstraintsJson { get; set; }
        public string CalculatedMinMaxConcentrateRatioConstraintsJson { get; set; }
        public bool ApplyIngredientPriceWhenIncluded { get; set; }
        public string PricelistSourceName { get; set; }
        /// <summary>
        /// Assigned to FormulaUsedMainMaterialConstraints on the recipe.
        /// </summary>
        public string UsedMainMaterialConstraintsJson { get; set; }
        public byte CodeOrigin { get; set; }
        public bool LoadingSheetUseFeedingRate { get; set; }
        /// <summary>
        /// Deserialized as Blobs.Swing.Deviations.SwingDeviations, written with its namespace path
        /// because this file has no using for that namespace.
        /// </summary>
        public string FormulaSwingDeviationsJson { get; set; }
        public int? PushPullFrameworkId { get; set; }
        public string LatestPushPullCommandsJson { get; set; }
        public string MainMaterialInfosJson { get; set; }
        public string ReasonForChange { get; set; }
        public int? ReferenceRecipeId { get; set; }
        public bool OverlayPriceFromIngredient { get; set; }
        /// <summary>
        /// Nullable and copied as is; a null here is not replaced by a generated value.
        /// </summary>
        public Guid? FormulaMasterGuid { get; set; }
        /// <summary>
        /// The only JSON column whose null fallback takes an argument: a null string yields new
        /// EntityIdBlobCollection("Recipe") rather than a parameterless instance.
        /// </summary>
        public string PushPullFrameworkRecipesJson { get; set; }
        public bool LiquidRecipe { get; set; }
        public double? Density { get; set; }
        /// <summary>
        /// This column and NutrientCostConstraintsJson map to MaterialCostConstraintValues and
        /// NutrientCostConstraintValues, and NutrientDeviationsJson maps to
        /// NutrientDeviationValues.
        /// </summary>
        public string MaterialCostConstraintsJson { get; set; }
        public string NutrientCostConstraintsJson { get; set; }
        public string NutrientDeviationsJson { get; set; }
        public int? WorkflowId { get; set; }
        public string WhenUsedInMultiblendName { get; set; }
        /// <summary>
        /// Assigned to FormulaIngoingNutrientConstraints on the recipe.
        /// </summary>
        public string IngoingNutrientConstraintsJson { get; set; }
        public int? MaterialPriceListId { get; set; }
        public int? CopiedFromId { get; set; }
        public DateTime? CopiedFromOn { get; set; }
        public bool AllowUpdateAsSubDuringCopy { get; set; }
        
        /// <summary>
        /// Builds the Recipe in one object initializer. Every blob follows the same rule: a null
        /// string gives a new empty instance, and any other string, including an empty one, goes to
        /// FromJson, so its result or exception passes straight through. For example, a null
        /// MainMaterialInfosJson gives an empty MainMaterialInfoCollection, while a JSON string is
        /// parsed into one. Each call parses again and returns a new Recipe.
        /// </summary>
        public Recipe ToDomainObject()
        {
            // StatusId and IgnoreIngredientRehydrationFactor are not declared in this class. Their
            // values come from the RecipeBaseRowModel part of this row.
            Recipe tr = new Recipe
            {
                ValidFrom = ValidFrom,
                ValidTill = ValidTill,
                FormulaIngredientOverlays = FormulaIngredientOverlaysJson != null ? FormulaIngredientOverlaysJson.FromJson<EntityIngredientOverlaysCollection>() : new EntityIngredientOverlaysCollection(),
                LoadingSheetCompositionByName = LoadingSheetCompositionByName,
                LoadingSheetAmountFed = LoadingSheetAmountFed,
                LoadingSheetRefusal = LoadingSheetRefusal,
                LoadingSheetNumberOfAnimals = LoadingSheetNumberOfAnimals,
                LoadingSheetNumberOfAnimalsFrom = LoadingSheetNumberOfAnimalsFrom,
                LoadingSheetNumberOfAnimalsTill = LoadingSheetNumberOfAnimalsTill,
                LoadingSheetNumberOfAnimalsStep = LoadingSheetNumberOfAnimalsStep,
                LoadingSheetBatchWeight = LoadingSheetBatchWeight,
                LoadingSheetBatchWeightFrom = LoadingSheetBatchWeightFrom,
                LoadingSheetBatchWeightTill = LoadingSheetBatchWeightTill,
                LoadingSheetBatchWeightStep = LoadingSheetBatchWeightStep,
                LoadingSheetPrintAmounts = LoadingSheetPrintAmounts,
                LoadingSheetPrintAccumulatedAmounts = LoadingSheetPrintAccumulatedAmounts,
                LoadingSheetPrintTotals = LoadingSheetPrintTotals,
                CompositionStateName = CompositionStateName,
                CompositionStateIncName = CompositionStateIncName,
                FormulaReferenceValuesOnTop = FormulaReferenceValuesOnTopJson != null ? FormulaReferenceValuesOnTopJson.FromJson<FormulaReferenceValuesOnTop>() : new FormulaReferenceValuesOnTop(),
                ReferencePricesOnTop = ReferencePricesOnTopJson != null ? ReferencePricesOnTopJson.FromJson<FormulaReferencePricesOnTop>() : new FormulaReferencePricesOnTop(),
                ActiveProductProductMasterId = ActiveProductProductMasterId,
                ReferenceActiveProductProductMasterId = ReferenceActiveProductProductMasterId,
                FeedingRateTypeName = FeedingRateTypeName,
                FeedingRateValue = FeedingRateValue,
                FormulaCalculatedMinMaxNutrientConstraints = CalculatedMinMaxNutrientConstraintsJson != null ? CalculatedMinMaxNutrientConstraintsJson.FromJson<CalculatedMinMaxNutrientConstraintCollection>() : new CalculatedMinMaxNutrientConstraintCollection(),
                FormulaCalculatedMinMaxConcentrateRatioConstraints = CalculatedMinMaxConcentrateRatioConstraintsJson != null ? CalculatedMinMaxConcentrateRatioConstraintsJson.FromJson<CalculatedMinMaxConcentrateRatioConstraintCollection>() : new CalculatedMinMaxConcentrateRatioConstraintCollection(),
                ApplyIngredientPriceWhenIncluded = ApplyIngredientPriceWhenIncluded,
                PricelistSourceName = PricelistSourceName,
                FormulaUsedMainMaterialConstraints = UsedMainMaterialConstraintsJson != null ? UsedMainMaterialConstraintsJson.FromJson<UsedMainMaterialConstraintCollection>() : new UsedMainMaterialConstraintCollection(),
                CodeOrigin = CodeOrigin,
                LoadingSheetUseFeedingRate = LoadingSheetUseFeedingRate,
                FormulaSwingDeviations = FormulaSwingDeviationsJson != null ? FormulaSwingDeviationsJson.FromJson<Blobs.Swing.Deviations.SwingDeviations>() : new Blobs.Swing.Deviations.SwingDeviations(),
                PushPullFrameworkId = PushPullFrameworkId,
                MainMaterialInfos = MainMaterialInfosJson != null ? MainMaterialInfosJson.FromJson<MainMaterialInfoCollection>() : new MainMaterialInfoCollection(),
                ReasonForChange = ReasonForChange,
                ReferenceRecipeId = ReferenceRecipeId,
                OverlayPriceFromIngredient = OverlayPriceFromIngredient,
                FormulaMasterGuid = FormulaMasterGuid,
                PushPullFrameworkRecipes = PushPullFrameworkRecipesJson != null ? PushPullFrameworkRecipesJson.FromJson<EntityIdBlobCollection>() : new EntityIdBlobCollection("Recipe"),
                StatusId = StatusId,
                LiquidRecipe = LiquidRecipe,
                Density = Density,
                MaterialCostConstraintValues = MaterialCostConstraintsJson != null ? MaterialCostConstraintsJson.FromJson<MaterialCostConstraintCollection>() : new MaterialCostConstraintCollection(),
                NutrientCostConstraintValues = NutrientCostConstraintsJson != null ? NutrientCostConstraintsJson.FromJson<NutrientCostConstraintCollection>() : new NutrientCostConstraintCollection(),
                NutrientDeviationValues = NutrientDeviationsJson != null ? NutrientDeviationsJson.FromJson<NutrientDeviationCollection>() : new NutrientDeviationCollection(),
                WorkflowId = WorkflowId,
                WhenUsedInMultiblendName = WhenUsedInMultiblendName,
                FormulaIngoingNutrientConstraints = IngoingNutrientConstraintsJson != null ? IngoingNutrientConstraintsJson.FromJson<IngoingNutrientConstraintCollection>() : new IngoingNutrientConstraintCollection(),
                MaterialPriceListId = MaterialPriceListId,
                CopiedFromId = CopiedFromId,
                CopiedFromOn = CopiedFromOn,
                IgnoreIngredientRehydrationFactor = IgnoreIngredientRehydrationFactor,
                AllowUpdateAsSubDuringCopy = AllowUpdateAsSubDuringCopy,
            };
            // Runs only after every property above is set, so any property that
            // HydrateDomainObject also assigns ends up with its value rather than the one from the
            // initializer.
            HydrateDomainObject(tr);
            return tr;
        }
    }
}
