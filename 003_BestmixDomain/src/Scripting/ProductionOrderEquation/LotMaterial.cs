/*
 * Read-only script view of one lot composition entry, covering quantities, dates, lot and material
 * identity, and status. Every property here has only a getter, so scripts can read a material but
 * not change it through this type. Scalar values go through GetProperty on the wrapped source.
 * Analysis and Parameters are nested script objects: each is created on first access, cached in a
 * private field and bound to the matching source collection. Registration pulls in ParameterValues
 * and LotAnalysis so that those nested types are known to the runtime.
 */
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.ProductionOrderEquation
{
	public class LotMaterial : NorrorelScriptListObject<ScriptProductionOrderLotCompositionValue>
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void RegisterScriptObjectClass(NorrorelScriptRuntime runtime) {
			// Dependent types are registered only when this type was added, so the chain stops at
			// an earlier registration of LotMaterial.
			if (runtime.AddScriptObjectType(typeof(LotMaterial), null)) {
				ParameterValues.RegisterScriptObjectClass(runtime);
				LotAnalysis.RegisterScriptObjectClass(runtime);
			}
		}

		public double? AllocatedQuantity {
			get { return GetProperty<double?>(this.Source.AllocatedQuantity); }
		}

		private LotAnalysis _scriptAnalysisValues;
		/// <summary>
		/// On first access a new LotAnalysis is created and stored in _scriptAnalysisValues, bound
		/// to Source.Analysis. Later reads reuse the cached wrapper.
		/// </summary>
		public LotAnalysis Analysis {
			get { return LazyGetProperty(lazyGetter: () => new LotAnalysis(), fieldForCaching: ref _scriptAnalysisValues, propertyValue: this.Source.Analysis); }
		}

		public DateTime? DateAvailable {
			get { return GetProperty<DateTime?>(this.Source.DateAvailable); }
		}

		public DateTime? DateIntake {
			get { return GetProperty<DateTime?>(this.Source.DateIntake); }
		}

		public DateTime? DateShelfLife {
			get { return GetProperty<DateTime?>(this.Source.DateShelfLife); }
		}

		public string LotCode {
			get { return GetProperty<string>(this.Source.LotCode); }
		}
		public string LotDescription {
			get { return GetProperty<string>(this.Source.LotDescription); }
		}
		public int? LotSite {
			get { return GetProperty<int?>(this.Source.LotSite); }
		}
		public string MaterialCode {
			get { return GetProperty<string>(this.Source.MaterialCode); }
		}
		public string MaterialDescription {
			get { return GetProperty<string>(this.Source.MaterialDescription); }
		}
		public int? MaterialSite {
			get { return GetProperty<int?>(this.Source.MaterialSite); }
		}
		public int? MaterialVersion {
			get { return GetProperty<int?>(this.Source.MaterialVersion); }
		}

		private ParameterValues _scriptParameterValues;
		/// <summary>
		/// Uses the same lazy, cached pattern as Analysis, with a ParameterValues wrapper over
		/// Source.ParameterValues.
		/// </summary>
		public ParameterValues Parameters {
			get {
				return
					LazyGetProperty(
						lazyGetter: () => new ParameterValues(),
						fieldForCaching: ref _scriptParameterValues,
						propertyValue: this.Source.ParameterValues);
			}
		}

		public double? QuantityBatch {
			get { return GetProperty<double?>(this.Source.QuantityBatch); }
		}

		public string Status {
			get { return GetProperty<string>(this.Source.Status); }
		}
	}
}
