/*
 * Script view of a formula product's analysis collection for label equations. The constructor
 * creates the OnProduct accessor, registration adds completions that offer the collection's keys
 * after OnProduct, the converter is fetched from the runtime once and cached, and Total is derived
 * from the owning product's composition.
 */
using System.ComponentModel;
using System.Linq;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// ProductAnalysisValues script class
	/// </summary>
	public class ProductAnalysisValues : NorrorelScriptBlobCollection<AnalysisValueCollection>
	{
		#region Variables

		private IAnalysisValueScriptConverter _scriptConverter;

		/// <summary>
		/// The Analysis Values OnProduct
		/// </summary>
		public ProductAnalysisValueOnProduct OnProduct;

		#endregion

		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
		{
			runtime.AddScriptObjectType(typeof(ProductAnalysisValues), PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			var value = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(Bestmix.Domain.Blobs.AnalysisValueCollection));
			// Keys come from the AnalysisValueCollection blob type and are attached as indexer
			// completions to ProductAnalysisValueOnProduct.
			editor.AddIndexerIntellisense(typeof (ProductAnalysisValueOnProduct), value);
		}

		#endregion

		public ProductAnalysisValues()
			: base(false)
		{
			OnProduct = new ProductAnalysisValueOnProduct(this);
		}

		#region Fields

		/// <summary>
		/// The ScriptConverter to convert this object into a DomainObject
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public override IAnalysisValueScriptConverter Converter
		{
			// Resolved by interface type on first read and kept in _scriptConverter for later
			// reads.
			get { return NorrorelLazy.Use(ref _scriptConverter, () => (IAnalysisValueScriptConverter) Runtime.GetConverter(typeof (IAnalysisValueScriptConverter))); }
		}

		/// <summary>
		/// Product to which this analysis belongs to
		/// </summary>
		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public Bestmix.Domain.DomainObjects.Formulas.Product Product
		{
			// An as cast, so this is null when the parent source object is not a formula Product,
			// and Total then cannot be read.
			get { return ParentSourceObject as Bestmix.Domain.DomainObjects.Formulas.Product; }
		}

		/// <summary>
		/// Total Amount of Analysis
		/// </summary>
		public double? Total
		{
			// With an absolute composition, amounts on base 40, 50 and none with evaporation
			// factor 0.9 give (40 + 50 + 0) / 0.9 = 100; otherwise the total is 1.
			get { return Product.HasAbsoluteComposition ? Product.Composition.Sum(y => y.AmountOnBase ?? 0) / Product.EvaporationFactor : 1; }
		}

		#endregion
	}
}
