/*
 * Production order equation version of the analysis values blob. It adds an OnProduct value
 * accessor bound to this instance and registers the type with the script runtime using the
 * inherited PopulateIntellisense callback.
 */
using Bestmix.Domain.Scripting.Base.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.ProductionOrderEquation
{
	public sealed class AnalysisValues : Base.Blobs.AnalysisValues
	{
		public AnalysisValueOnProduct OnProduct;

		public AnalysisValues() {
			OnProduct = new AnalysisValueOnProduct(this);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime) {
			runtime.AddScriptObjectType(typeof(AnalysisValues), PopulateIntellisense);
		}
	}
}
