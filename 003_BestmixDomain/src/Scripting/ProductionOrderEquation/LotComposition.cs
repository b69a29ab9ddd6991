/*
 * Script list that exposes lot composition values as LotMaterial items. Registering it also chains
 * registration down to the element type.
 */
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.ProductionOrderEquation
{
	public sealed class LotComposition : NorrorelScriptList<LotMaterial, ScriptProductionOrderLotCompositionValue>
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime) {
			// LotMaterial, and through it its own dependents, is registered only when
			// AddScriptObjectType returns true for this type.
			if (runtime.AddScriptObjectType(typeof(LotComposition), null)) {
				LotMaterial.RegisterScriptObjectClass(runtime);
			}
		}
	}
}
