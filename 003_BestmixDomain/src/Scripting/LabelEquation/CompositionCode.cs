/*
 * Read-only script value that returns the material code of a composition entry, exposed as
 * Composition.Code.
 */
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// CompositionCode. The Code of this Composition.
	/// </summary>
	public sealed class CompositionCode : NorrorelScriptBlobReadOnlyValue<ProductCompositionValues, CompositionValueCollection, CompositionValue>
	{
		public CompositionCode(ProductCompositionValues parent, string scriptPropertyName)
			: base(parent, scriptPropertyName)
		{
		}

		protected override object Get(CompositionValue compositionValue)
		{
			// Null when there is no composition value; otherwise the code of its material.
			return compositionValue?.Material.Code;
		}
	}
}
