/*
 * Script object for a production order. It exposes scalar fields, several of them writable,
 * together with lazily created nested script wrappers for parameters, analysis, lot composition,
 * nutrient constraints and table parameters. Every read and write goes to the domain production
 * order held in SourceObject. ResetSourceObject lets one script object be pointed at another
 * order: it first clears the cached wrappers so they are rebuilt against the new source on next
 * access. Registration adds this type once, along with the nested wrapper types and the
 * OptimizationStatus enum.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Scripting.Base.Objects;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.ProductionOrderEquation
{
	public sealed class ProductionOrder : DomainObjectWithCodeDescFolder
	{
		/// <summary>
		/// Casts SourceObject on every access, so it must hold a domain ProductionOrder or each
		/// property throws InvalidCastException.
		/// </summary>
		private DomainObjects.Procision.ProductionOrder Source {
			get { return (DomainObjects.Procision.ProductionOrder)SourceObject; }
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime) {
			// The dependent types and the enum are registered only when this type was newly added
			// by the call.
			if (runtime.AddScriptObjectType(GetType(), null)) {
				AnalysisValues.RegisterScriptObjectClass(runtime);
				ParameterValues.RegisterScriptObjectClass(runtime);
				TableParameters.RegisterScriptObjectClass(runtime);
				runtime.AddScriptEnum(typeof(OptimizationStatus));
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetSourceObject(DomainObjects.Procision.ProductionOrder productionOrder) {
			ResetState();
			this.SourceObject = productionOrder;
		}

		/// <summary>
		/// Nulls all five cached wrapper fields. Any new lazily cached property must also be
		/// cleared here, or it will outlive a ResetSourceObject.
		/// </summary>
		private void ResetState() {
			_scriptParameters = null;
			_scriptAnalysisValue = null;
			_scriptAnalysisOnProduct = null;
			_scriptTableParameters = null;
			_scriptLotComposition = null;
		}


		public int Template {
			get { return GetProperty<int>(Source.TemplateId); }
			// SetProperty gets the setter lambda, the new value and the current TemplateId. Site
			// and ProductionLine use the same pattern.
			set { SetProperty<int>(x => { Source.TemplateId = x; }, value, Source.TemplateId); }
		}

		public int PONumber {
			get { return GetProperty<int>(this.Source.PONumber); }
		}

		public int Site {
			get { return GetProperty<int>(Source.SiteId); }
			set { SetProperty<int>(x => { Source.SiteId = x; }, value, Source.SiteId); }
		}

		public int? ProductionLine {
			get { return GetProperty<int?>(Source.ProductionLineId); }
			set { SetProperty<int?>(x => { Source.ProductionLineId = x; }, value, Source.ProductionLineId); }
		}

		public double? BatchWeight {
			// Reads VisualBatchWeight from the source, and scripts cannot set it.
			get { return GetProperty<double?>(this.Source.VisualBatchWeight); }
		}

		public string InternalReference {
			get { return GetProperty<string>(this.Source.InternalReference); }
		}

		public OptimizationStatus? OptimizationStatus {
			// The status is stored on the source as a name string. GetEnum and SetEnum convert
			// between that string and the nullable OptimizationStatus value.
			get { return GetEnum<OptimizationStatus>(Source.OptimizationStatusName); }
			set { SetEnum<OptimizationStatus>(x => Source.OptimizationStatusName = x, value, Source.OptimizationStatusName); }
		}

		private ParameterValues _scriptParameters;
		/// <summary>
		/// Created on first access and cached in _scriptParameters until ResetState clears it.
		/// </summary>
		public ParameterValues Parameters {
			get { return LazyGetProperty(lazyGetter: () => new ParameterValues(),
                    fieldForCaching: ref _scriptParameters,
                    propertyValue: Source.ParameterValues); }
		}

		private AnalysisValues _scriptAnalysisValue;
		public AnalysisValues Analysis {
			get { return LazyGetProperty(lazyGetter: () => new AnalysisValues(),
                fieldForCaching: ref _scriptAnalysisValue,
                propertyValue: Source.Analysis); }
			}

		private LotComposition _scriptLotComposition;
		public LotComposition LotComposition {
			get { return LazyGetProperty(lazyGetter: () => new LotComposition(),
                fieldForCaching: ref _scriptLotComposition,
                propertyValue: Source.ScriptLotComposition); }
		}

		private NutrientConstraintsForSameType _scriptAnalysisOnProduct;
		/// <summary>
		/// Lazily wraps the source's on-product analysis constraints in a
		/// NutrientConstraintsForSameType object.
		/// </summary>
		public NutrientConstraintsForSameType AnalysisConstraintsOnProduct {
			get { return LazyGetProperty(lazyGetter: () => new NutrientConstraintsForSameType(),
                fieldForCaching: ref _scriptAnalysisOnProduct,
                propertyValue: Source.AnalysisConstraintsOnProduct); }
		}

		private TableParameters _scriptTableParameters;
		/// <summary>
		/// Bound to the same Source.ParameterValues as Parameters, giving a second, table-oriented
		/// view over the same data with its own cached wrapper.
		/// </summary>
		public TableParameters TableParameters {
			get {
				return LazyGetProperty(lazyGetter: () => new TableParameters(),
					fieldForCaching: ref _scriptTableParameters,
					propertyValue: Source.ParameterValues);
			}
		}
	}
}
