/*
 * Describes one parametric run of the multiblend optimization: which target is varied, its current
 * value, the from/till/step range, the identifiers that locate the varied constraint, and the
 * optimize arguments to run with. Each parameterized constructor accepts only its own family of
 * target names (global, local material, local consolidated material, local nutrient). It sets just
 * the identifiers that family needs and throws ArgumentOutOfRangeException for any other name.
 * Fields outside that family keep their defaults, so consumers must read ParametricsTargetName to
 * know which identifiers are filled.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Parametrics;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendOptimizationParametricsArg:CustomFunctionArgument
    {
        /// <summary>
        /// Skips target name validation and leaves every property at its default (SiteId 0,
        /// NutrientId 0, DimensionId null). Whoever fills it through the setters must supply a
        /// consistent target name and identifiers.
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg()
        {
        }
        /// <summary>
        /// ProductionDashboard MnD-Series GlobalMarketPrice,GlobalStockPrice,GlobalContractStockPrice,GlobalMarketMaterialMinimum,GlobalMarketMaterialMaximum,GlobalStockMaterialMinimum,GlobalStockMaterialMaximum,GlobalContractStockMaterialMinimum,GlobalContractStockMaterialMaximum,GlobalConsumptionMaterialMinimum,GlobalConsumptionMaterialMaximum,GlobalConsolidatedMaterialMinimum,GlobalConsolidatedMaterialMaximum
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg(double? currentValue, FromTillStep fromTillStep, int? dimensionId, int siteId, NorrorelTypedId materialTypedId ,string parametricsTargetName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            // Global targets are prices, plus material minimum and maximum for market, stock,
            // contract stock, consumption and consolidated. This sets SiteId, DimensionId and
            // MaterialTypedId, and leaves MainFormulaTypedId, MaterialParentFormulaTypedId,
            // NutrientId and ConstraintTypeName at their defaults. The nameof cases make matching
            // exact and case sensitive, so passing a local name such as LocalMaterialMinimum here
            // throws. The overload without a dimension id chains here with null, so DimensionId
            // stays null for it.
            switch (parametricsTargetName)
            {
                case nameof(BestmixMultiblendParametricsTarget.GlobalMarketPrice):
                case nameof(BestmixMultiblendParametricsTarget.GlobalStockPrice):
                case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockPrice):
                case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalMarketMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalStockMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalContractStockMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalConsumptionMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.GlobalConsolidatedMaterialMaximum):
                    CurrentValue = currentValue;
                    FromTillStep = fromTillStep;
                    DimensionId = dimensionId;
                    SiteId = siteId;
                    MaterialTypedId = materialTypedId;
                    ParametricsTargetName = parametricsTargetName;
                    RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"This parametrics mode ({parametricsTargetName}) is not supported");
            }
        }
        /// <summary>
        /// ProductionDashboard MnD-Series GlobalMarketPrice,GlobalStockPrice,GlobalContractStockPrice,GlobalMarketMaterialMinimum,GlobalMarketMaterialMaximum,GlobalStockMaterialMinimum,GlobalStockMaterialMaximum,GlobalContractStockMaterialMinimum,GlobalContractStockMaterialMaximum,GlobalConsumptionMaterialMinimum,GlobalConsumptionMaterialMaximum,GlobalConsolidatedMaterialMinimum,GlobalConsolidatedMaterialMaximum
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg(double? currentValue, FromTillStep fromTillStep, int siteId, NorrorelTypedId materialTypedId ,string parametricsTargetName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg):this(currentValue, fromTillStep, null, siteId, materialTypedId, parametricsTargetName, recipeMultiblendOptimizeArg)
        {

        }
        /// <summary>
        /// RecipeMultiblend LocalMaterialMinimum,LocalMaterialMaximum
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg(double? currentValue, FromTillStep fromTillStep, NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialParentFormulaTypedId, NorrorelTypedId materialTypedId, string parametricsTargetName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            // Local material targets: minimum, maximum, lower limit and upper limit. This needs
            // the main formula, the formula the material sits in, and the material itself, while
            // SiteId stays 0 and DimensionId null. Overload resolution tells it apart from the
            // global seven-argument constructor by the third parameter, a typed id instead of
            // int?.
            switch (parametricsTargetName)
            {
                case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.LocalMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.LocalMaterialLowerLimit):
                case nameof(BestmixMultiblendParametricsTarget.LocalMaterialUpperLimit):
                    CurrentValue = currentValue;
                    FromTillStep = fromTillStep;
                    MainFormulaTypedId = mainFormulaTypedId;
                    MaterialParentFormulaTypedId = materialParentFormulaTypedId;
                    MaterialTypedId = materialTypedId;
                    ParametricsTargetName = parametricsTargetName;
                    RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"This parametrics mode ({parametricsTargetName}) is not supported");
            }
        }
        /// <summary>
        /// RecipeMultiblend LocalConsolidatedMaterialMinimum,LocalConsolidatedMaterialMaximum
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg(double? currentValue, FromTillStep fromTillStep, NorrorelTypedId mainFormulaTypedId, NorrorelTypedId materialTypedId, string parametricsTargetName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            // Local consolidated material targets, with the same four bounds. Only the main
            // formula and the material are located, so MaterialParentFormulaTypedId stays at its
            // default. This six-argument form differs from the global six-argument overload by its
            // third parameter, a typed id instead of an int site id.
            switch (parametricsTargetName)
            {
                case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMinimum):
                case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialMaximum):
                case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialLowerLimit):
                case nameof(BestmixMultiblendParametricsTarget.LocalConsolidatedMaterialUpperLimit):
                    CurrentValue = currentValue;
                    FromTillStep = fromTillStep;
                    MainFormulaTypedId = mainFormulaTypedId;
                    MaterialTypedId = materialTypedId;
                    ParametricsTargetName = parametricsTargetName;
                    RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"This parametrics mode ({parametricsTargetName}) is not supported");
            }
        }

        /// <summary>
        /// Local nutrient targets, with the same four bounds. The constraint is located by main
        /// formula, nutrient id and constraint type name instead of a material, so MaterialTypedId
        /// stays at its default. Example: LocalNutrientMaximum with nutrient id 12 sets NutrientId
        /// to 12 and stores the type name, while passing LocalMaterialMaximum here throws.
        /// </summary>
        public RecipeMultiblendOptimizationParametricsArg(double? currentValue, FromTillStep fromTillStep, NorrorelTypedId mainFormulaTypedId, int nutrientId, string constraintTypeName, string parametricsTargetName, RecipeMultiblendOptimizeArg recipeMultiblendOptimizeArg)
        {
            switch (parametricsTargetName)
            {
                case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMinimum):
                case nameof(BestmixMultiblendParametricsTarget.LocalNutrientMaximum):
                case nameof(BestmixMultiblendParametricsTarget.LocalNutrientLowerLimit):
                case nameof(BestmixMultiblendParametricsTarget.LocalNutrientUpperLimit):
                    CurrentValue = currentValue;
                    FromTillStep = fromTillStep;
                    MainFormulaTypedId = mainFormulaTypedId;
                    NutrientId = nutrientId;
                    ConstraintTypeName = constraintTypeName;
                    ParametricsTargetName = parametricsTargetName;
                    RecipeMultiblendOptimizeArg = recipeMultiblendOptimizeArg;
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"This parametrics mode ({parametricsTargetName}) is not supported");
            }
        }
        public double? CurrentValue { get; set; }
        public FromTillStep FromTillStep { get; set; }
        public int SiteId { get; set; }
        public int? DimensionId { get; set; }
        public NorrorelTypedId MainFormulaTypedId { get; set; }
        public NorrorelTypedId MaterialParentFormulaTypedId { get; set; }
        public NorrorelTypedId MaterialTypedId { get; set; }
        public int NutrientId { get; set; }
        public string ConstraintTypeName { get; set; }
        /// <summary>
        /// Not serialized. It is resolved from ParametricsTargetName through GetByName on every
        /// read, so only the name travels in JSON, and changing the name through its setter changes
        /// this value.
        /// </summary>
        [JsonIgnore]
        public BestmixMultiblendParametricsTarget ParametricsTarget => BestmixMultiblendParametricsTarget.GetByName(ParametricsTargetName);
        public string ParametricsTargetName { get; set; }
        /// <summary>
        /// The optimize settings carried with the run. No constructor checks them for null.
        /// </summary>
        public RecipeMultiblendOptimizeArg RecipeMultiblendOptimizeArg { get; set; }
    }
}
