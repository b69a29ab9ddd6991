/*
 * Returns the layout component composition data and the layout settings composition for a recipe
 * preview.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Labeling;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetLayoutComponentDataForPreviewInRecipeResult : CustomFunctionArgument
	{
		/// <summary>
		/// The settings type is written with its Blobs.Labels namespace qualifier.
		/// </summary>
		public GetLayoutComponentDataForPreviewInRecipeResult(LayoutComponentCompositionData layoutComponentCompositionData, Blobs.Labels.LayoutSettingsComposition layoutSettingsComposition)
		{
			LayoutComponentCompositionData = layoutComponentCompositionData;
			LayoutSettingsComposition = layoutSettingsComposition;
		}

		public LayoutComponentCompositionData LayoutComponentCompositionData { get; set; }
		public Blobs.Labels.LayoutSettingsComposition LayoutSettingsComposition { get; set; }
	}
}
