/*
 * Read-only script value returning a composition entry's VisualAmountPercentageMainFE, exposed as
 * Composition.Percentage.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// CompositionPercentage. The Percentage of the Composition.
	/// </summary>
	public sealed class CompositionPercentage : NorrorelScriptBlobReadOnlyValue<ProductCompositionValues, CompositionValueCollection, CompositionValue>
	{
		public CompositionPercentage(ProductCompositionValues parent, string scriptPropertyName)
			: base(parent, scriptPropertyName)
		{
		}

		protected override object Get(CompositionValue compositionValue)
		{
			// Yields null rather than throwing when no composition value is passed.
			return compositionValue?.VisualAmountPercentageMainFE;
		}
	}
}
