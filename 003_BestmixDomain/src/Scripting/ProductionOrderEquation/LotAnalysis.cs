/*
 * Exposes a lot's analysis overlay collection to equation scripts as values picked by code, in two
 * forms: on product and on dry matter. LotAnalysis is the blob collection. Its OnProduct and
 * OnDryMatter members are value wrappers, each built from the parent and a property name, and each
 * reads or writes one field of the overlay that a code selects. Registering the type adds it to
 * the script runtime. PopulateIntellisense then offers the collection's value codes as indexer
 * keys in the script editor.
 */
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Scripting.Base.Blobs;
using Bestmix.Domain.Scripting.Common.Dtos;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.ProductionOrderEquation
{
	public sealed class LotAnalysis : NorrorelScriptBlobCollection<ScriptProductionOrderLotOverlayCollection>
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IAnalysisValueScriptConverter Converter;

		public LotAnalysisOnProduct OnProduct;
		public LotAnalysisOnDryMatter OnDryMatter;

		public LotAnalysis()
			: base(false) {
			// Both wrappers receive this collection as their parent, so any value a script reads
			// or writes goes through the overlays held here.
			OnProduct = new LotAnalysisOnProduct(this);
			OnDryMatter = new LotAnalysisOnDryMatter(this);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime) {
			// Registers LotAnalysis itself; script access goes through the indexed value types
			// filled in below.
			runtime.AddScriptObjectType(typeof(LotAnalysis), PopulateIntellisense);
		}

		/// <summary>
		/// Asks the runtime for the value codes known for the overlay collection type and offers
		/// them as indexer keys for the two listed analysis types. Script authors are then offered
		/// valid codes after an indexer bracket.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor) {
			ICollection<string> valueCodes = runtime.GetIntellisenseValuesForBlobCollectionType(typeof(ScriptProductionOrderLotOverlayCollection));
			Type[] valueTypes = {
			                    	typeof(AnalysisOnProduct), typeof(AnalysisOnDryMatter)
			                    };
			editor.AddIndexerIntellisense(valueTypes, valueCodes);
		}

	}

	public sealed class LotAnalysisOnProduct : NorrorelScriptBlobValue<LotAnalysis, ScriptProductionOrderLotOverlayCollection, ScriptProductionOrderLotOverlay>
	{
		public LotAnalysisOnProduct(LotAnalysis parent)
			: base(parent, "OnProduct") {
		}
		/// <summary>
		/// The null-conditional makes a missing overlay read as null instead of throwing.
		/// </summary>
		protected override object Get(ScriptProductionOrderLotOverlay scriptProductionOrderLotOverlay) {
			return scriptProductionOrderLotOverlay?.ValueOnProduct;
		}
		/// <summary>
		/// Unlike Get, this expects a non-null overlay. The incoming script value is turned into a
		/// double? by ToNullableDouble before it is stored on the product basis.
		/// </summary>
		protected override void Set(ScriptProductionOrderLotOverlay scriptProductionOrderLotOverlay, object value) {
			scriptProductionOrderLotOverlay.ValueOnProduct = value.ToNullableDouble();
		}
	}

	public sealed class LotAnalysisOnDryMatter : NorrorelScriptBlobValue<LotAnalysis, ScriptProductionOrderLotOverlayCollection, ScriptProductionOrderLotOverlay>
	{
		public LotAnalysisOnDryMatter(LotAnalysis parent)
			: base(parent, "OnDryMatter") {
		}
		/// <summary>
		/// Returns null when no overlay exists for the requested code.
		/// </summary>
		protected override object Get(ScriptProductionOrderLotOverlay scriptProductionOrderLotOverlay) {
			return scriptProductionOrderLotOverlay?.ValueOnDryMatter;
		}
		/// <summary>
		/// Expects a non-null overlay and stores the converted double? on the dry matter basis,
		/// leaving ValueOnProduct untouched.
		/// </summary>
		protected override void Set(ScriptProductionOrderLotOverlay scriptProductionOrderLotOverlay, object value) {
			scriptProductionOrderLotOverlay.ValueOnDryMatter = value.ToNullableDouble();
		}
	}
}
