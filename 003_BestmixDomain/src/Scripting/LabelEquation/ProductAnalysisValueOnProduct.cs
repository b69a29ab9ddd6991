using Bestmix.Domain.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// ProductAnalysisValue. The product-analysis in Analysis on product.
	/// </summary>
	public sealed class ProductAnalysisValueOnProduct : NorrorelScriptBlobValue<ProductAnalysisValues, AnalysisValueCollection, AnalysisValue>
	{
		/// <summary>
		/// Reads and writes the analysis value's ValueOnProduct, reached from the analysis as OnProduct.
		/// </summary>
		public ProductAnalysisValueOnProduct(ProductAnalysisValues parent)
			: base(parent, "ValueOnProduct")
		{
		}

	}
}
