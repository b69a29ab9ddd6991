/*
 * Script view of a product's composition collection for label equations. The constructor builds
 * the Code, Percentage and BatchWeight accessors, each given this collection as parent and one of
 * the constant property names, and registration attaches indexer completions for the collection's
 * keys to those three accessor types.
 */
using System.ComponentModel;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.LabelEquation
{
	/// <summary>
	/// ProductCompositionValues script class
	/// </summary>
	public class ProductCompositionValues : NorrorelScriptBlobCollection<CompositionValueCollection>
	{
		#region Constants

		/// <summary>
		/// Composition.Code
		/// </summary>
		public const string CodePropertyName = "Composition.Code";

		/// <summary>
		/// Composition.Percentage
		/// </summary>
		public const string PercentagePropertyName = "Composition.Percentage";

		/// <summary>
		/// Composition.BatchWeight
		/// </summary>
		public const string BatchWeightPropertyName = "Composition.BatchWeight";

		#endregion

		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
		{
			runtime.AddScriptObjectType(typeof(ProductCompositionValues), PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			var value = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(Bestmix.Domain.Blobs.CompositionValueCollection));
			// One value string from the CompositionValueCollection blob type serves all three
			// accessor types, so the same keys are offered after Code, Percentage and BatchWeight.
			editor.AddIndexerIntellisense(new[] { typeof (CompositionCode), typeof (CompositionPercentage), typeof (CompositionBatchWeight) }, value);
		}

		#endregion

		#region Variables

		/// <summary>
		/// The Composition Code
		/// </summary>
		public CompositionCode Code;

		/// <summary>
		/// The Composition Percentage
		/// </summary>
		public CompositionPercentage Percentage;

		/// <summary>
		/// The Composition BatchWeight
		/// </summary>
		public CompositionBatchWeight BatchWeight;

		#endregion

		public ProductCompositionValues()
			: base(false)
		{
			// Each accessor is given its full dotted name from the constants above, such as
			// Composition.Code, not just the field name.
			Code = new CompositionCode(this, CodePropertyName);
			Percentage = new CompositionPercentage(this, PercentagePropertyName);
			BatchWeight = new CompositionBatchWeight(this, BatchWeightPropertyName);
		}
	}
}
