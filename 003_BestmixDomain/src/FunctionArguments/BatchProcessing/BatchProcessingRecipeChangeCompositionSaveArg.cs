/*
 * Holds the settings and changed recipes for a batch composition change save. The two collections
 * start empty, while ReplaceMaterialInfoList stays null until it is set.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingRecipeChangeCompositionSaveArg : CustomFunctionArgument
{
   public string ReplaceCompositionActionName { get; set; }
   public bool ReplaceDeclaration { get; set; }
   public string ReasonForChange { get; set; }
   public bool? RecalculateAnalysis { get; set; }
   /// <summary>
   /// Each tuple holds two typed ids with unnamed items, so callers must keep the same order when
   /// writing and reading.
   /// </summary>
   public List<(NorrorelTypedId, NorrorelTypedId)> ReplaceMaterialInfoList { get; set; }
   public bool ReplaceToNewVersion { get; set; }
   public List<Recipe> ChangedRecipes { get; set; } = [];
   /// <summary>
   /// Keyed by an int with one double per key. The collection expression creates an empty
   /// dictionary.
   /// </summary>
   public Dictionary<int, double> EvaporationFactorsByRecipe { get; set; } = [];
}
