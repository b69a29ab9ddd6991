/*
 * Bundles the inputs for building product post-processing data after a refresh. The constructor
 * takes ten values and stores them unchanged. All ten properties are get-only, so they cannot be
 * reassigned after construction. Mutable objects, such as the dictionary and the configurations,
 * can still be changed through the references they return.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BuildRefreshProductPostProcessingDataArg : CustomFunctionArgument
{
   public BuildRefreshProductPostProcessingDataArg(Dictionary<int, ListProduct> activeProductByProductMasterId, ListIngredientPricelist ingredientPricelist, Configuration postProcessingConfiguration, Configuration reportConfiguration, bool saveProducts, bool generateReports, bool useTargetValuesFromRecipe, string postProcessingProductActivationTypeName, bool automaticRunEvaluationEquation, bool automaticRunFinancialEquation) 
   {
      ActiveProductByProductMasterId = activeProductByProductMasterId;
      IngredientPricelist = ingredientPricelist;
      PostProcessingConfiguration = postProcessingConfiguration;
      ReportConfiguration = reportConfiguration;
      SaveProducts = saveProducts;
      GenerateReports = generateReports;
      UseTargetValuesFromRecipe = useTargetValuesFromRecipe;
      PostProcessingProductActivationTypeName = postProcessingProductActivationTypeName;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
   }

   /// <summary>
   /// The dictionary is keyed by int and holds one ListProduct per key. The same instance passed in
   /// is kept.
   /// </summary>
   public Dictionary<int, ListProduct> ActiveProductByProductMasterId { get; }
   public ListIngredientPricelist IngredientPricelist { get; }
   public Configuration PostProcessingConfiguration { get; }
   public Configuration ReportConfiguration { get; }
   public bool SaveProducts { get; }
   public bool GenerateReports { get; }
   public bool UseTargetValuesFromRecipe { get; }
   /// <summary>
   /// Stored as a name string rather than a typed value, so it is compared by text wherever it is
   /// read.
   /// </summary>
   public string PostProcessingProductActivationTypeName { get; }
   public bool AutomaticRunEvaluationEquation { get; }
   public bool AutomaticRunFinancialEquation { get; }
}
