/*
 * Read-only script value that returns a composition entry's visually rounded weight, reached in
 * scripts through Composition.BatchWeight.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// CompositionBatchWeight. The Batchweight of this Composition.
	/// </summary>
	public sealed class CompositionBatchWeight : NorrorelScriptBlobReadOnlyValue<ProductCompositionValues, CompositionValueCollection, CompositionValue>
	{
		public CompositionBatchWeight(ProductCompositionValues parent, string scriptPropertyName)
			: base(parent, scriptPropertyName)
		{
		}

		protected override object Get(CompositionValue compositionValue)
		{
			// A missing composition value gives null instead of an exception.
			return compositionValue?.VisualRoundedWeight;
		}
	}
}
