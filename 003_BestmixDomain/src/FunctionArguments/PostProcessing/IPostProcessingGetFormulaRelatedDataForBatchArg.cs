/*
 * The four post-processing settings that IMultiblendExecutePostProcessingArg inherits: the
 * pricelist override, the GHS feature flag, and the main and sub save-as-ingredient settings.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.FunctionArguments.Ingredients;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
	public interface IPostProcessingGetFormulaRelatedDataForBatchArg
	{
		int? IngredientPricelistIdOverride { get; }
		bool HasGhsFeature { get; }
		SaveAsIngredientSettings MainSaveAsIngredientSettings { get; }
		SaveAsIngredientSettings SubSaveAsIngredientSettings { get; }
	}
}
