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
		/// "OnProduct" is the script name under which this value is reached from the analysis.
		/// </summary>
		public ProductAnalysisValueOnProduct(ProductAnalysisValues parent)
			: base(parent, "OnProduct")
		{
		}

	}
}
