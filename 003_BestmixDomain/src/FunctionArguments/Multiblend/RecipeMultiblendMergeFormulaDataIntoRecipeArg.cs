/*
 * Packs one formula's data for merging into its recipe: recipe id, composition, analysis, each
 * family of constraint collections, material infos, label settings, flags and prices. The main
 * constructor copies these from a FormulaData object and adds optional swing deviations and
 * parameter values. The parameterless constructor, marked for JSON, leaves everything at defaults
 * so the deserializer fills the public setters. Every property is settable, so a caller may adjust
 * the bundle after building it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public sealed class RecipeMultiblendMergeFormulaDataIntoRecipeArg : CustomFunctionArgument
    {
        /// <summary>
        /// Used for deserialization. No field is set here, so UpdateLocalConstraints stays false
        /// unless the JSON carries it, unlike with the main constructor.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMergeFormulaDataIntoRecipeArg()
        {
        }
        
        public RecipeMultiblendMergeFormulaDataIntoRecipeArg(Dtos.Multiblend.FormulaData formulaData, SwingDeviations swingDeviations, ParameterValueCollection parameterValues)
        {
            // formulaData must not be null, because the first member read on it would throw
            // NullReferenceException. Each value is taken from it as is, with no checks.
            RecipeId = formulaData.RecipeId;
            Composition = formulaData.Composition;
            Analysis = formulaData.Analysis;
            // Always true when built from formula data, whatever FormulaData holds. Only the JSON
            // path or a later set can make it false.
            UpdateLocalConstraints = true;
            MaterialConstraints = formulaData.MaterialConstraints;
            MainMaterialConstraints = formulaData.MainMaterialConstraints;
            NutrientConstraints = formulaData.NutrientConstraints;
            ConsolidatedMaterialConstraints = formulaData.ConsolidatedMaterialConstraints;
            ExternalMaterialConstraints = formulaData.ExternalMaterialConstraints;
            InternalMaterialConstraints = formulaData.InternalMaterialConstraints;
            MaterialCostConstraints = formulaData.MaterialCostConstraints;
            NutrientCostConstraints = formulaData.NutrientCostConstraints;
            ConcentrateRatioConstraints = formulaData.ConcentrateRatioConstraints;
            SwingConstraints = formulaData.SwingConstraints;
            MaterialInfos = formulaData.MaterialInfos;
            ListIngredientsSettings = formulaData.ListIngredientsSettings;
            RecipeDeclarationSettings = formulaData.RecipeDeclarationSettings;
            IsRecipe = formulaData.IsRecipe;
            IsFixed = formulaData.IsFixed;
            IsManual = formulaData.IsManual;
            CompositionStateName = formulaData.CompositionStateName;
            EvaporationFactor = formulaData.EvaporationFactor;
            VisualMultiblendPrice = formulaData.VisualMultiblendPrice;
            // Swing deviations and parameter values are optional and come from the arguments, not
            // from formulaData. When either is null, the property keeps its default of null.
            if(swingDeviations != null)
                SwingDeviations = swingDeviations;
            if(parameterValues != null)            
                ParameterValues = parameterValues;
        }
        
        public int RecipeId { get; set; }
        public CompositionValueCollection Composition { get; set; }
        public AnalysisValueCollection Analysis { get; set; }
        public bool UpdateLocalConstraints { get; set; }
        public MaterialConstraintCollection MaterialConstraints { get; set; }
        public MainMaterialConstraintCollection MainMaterialConstraints { get; set; }
        public NutrientConstraintCollection NutrientConstraints { get; set; }
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
        public InternalMaterialConstraintCollection InternalMaterialConstraints { get; set; }
        public MaterialCostConstraintCollection MaterialCostConstraints { get; set; }
        public NutrientCostConstraintCollection NutrientCostConstraints { get; set; }
        public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints { get; set; }
        public SwingConstraints SwingConstraints { get; set; }
        public MaterialInfoCollection MaterialInfos { get; set; }
        public ListIngredientsSettings ListIngredientsSettings { get; set; }
        public RecipeDeclarationSettings RecipeDeclarationSettings { get; set; }
        public SwingDeviations SwingDeviations { get; set; }
        public ParameterValueCollection ParameterValues { get; set; }        
        public bool IsRecipe { get; set; }
        public bool IsFixed { get; set; }
        public bool IsManual { get; set; }
        public string CompositionStateName { get; set; }
        public double EvaporationFactor { get; set; }
        /// <summary>
        /// Nullable, so a formula without a visual multiblend price carries null here rather than
        /// zero.
        /// </summary>
        public double? VisualMultiblendPrice { get; set; }
    }
}
