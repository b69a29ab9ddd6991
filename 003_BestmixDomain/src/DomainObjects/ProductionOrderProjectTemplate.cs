/*
 * Holds a persisted template that sets the defaults for production order projects. It stores
 * referenced entities as nullable ids, with list objects that look up each id on every read. Enum
 * choices are stored as name strings, and read-only enum properties resolve them by name. The
 * template also owns the selection and information collections, which the constructor creates up
 * front. Each setter returns early when the value is unchanged, then raises change notifications
 * for the properties derived from the field before notifying the field itself.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Bestmix.Domain.DomainObjects {
	/// <summary>
	/// The class is sealed, so its setters and the initializer are the only code in the type that
	/// maintain the pairing of stored field and notified dependent. Persistence-related attributes
	/// mark which members are stored, and JsonIgnore marks values that are recomputed from other
	/// members.
	/// </summary>
	public sealed class ProductionOrderProjectTemplate : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixProductionOrderSubType>, IHasDomainSubType, IHasNutrientSelectionTableSelection, ITemplateWithNutrientSelections, IDomainObject, IHasId, IHasDisplayValue, IHasDisplayToken, IOverwritable, IHasImage, IHasAuditUIFields, IHasAuditFields, INorrorelErrorInfo, IDataErrorInfo, IHasDomainKey, IHasFieldErrors, IMapsToDomainType, IMetaModelObject, IHasSecurityKey, IHasNutrientSelections, IHasReportDefinitionSelections, IHasExtraInformationValues, IHasParameterSelectionValues {
		/// <summary>
		/// A new template starts with empty collections and default settings instead of nulls.
		/// HasAdditionalExtraInformation and GetNewExtraInformationStartSequence enumerate two of
		/// these collections as soon as they are read.
		/// </summary>
		public ProductionOrderProjectTemplate() {
			InitializeProductionOrderProjectTemplate();
		}

		/// <summary>
		/// The method is public, so it can be called again to swap in fresh, empty instances. Each
		/// assignment goes through the property setter, so a new instance that is not Equal to the
		/// current one raises that property's change notification.
		/// </summary>
		public void InitializeProductionOrderProjectTemplate() {
			TemplateSettings = new ProductionOrderProjectTemplateSettings();
			ReportDefinitionSelections = new ReportDefinitionSelectionValueCollection();
			ExtraParameterInformationValues = new ExtraParameterInformationValueCollection();
			ExtraGeneralParameterInformationValues = new ExtraGeneralParameterInformationValueCollection();
			ParameterSelections = new ParameterSelectionValueCollection();
			NutrientSelectionTables = new NutrientSelectionTableSelectionValueCollection();
			// The folder id collection is built with the folder domain type, so the ids it holds
			// are bound to folders rather than to nutrient selection tables themselves.
			NutrientSelectionTableFolders = new EntityIdBlobCollection(BestmixDomainType.Folder);
			NutrientSelectionValues = new NutrientSelectionValueCollection();
		}

		#region Implementation of IHasDomainKey

		/// <summary>
		/// The key depends only on Code, so two templates with the same Code produce the same
		/// DomainKey whatever folder they sit in.
		/// </summary>
		public override string DomainKey { get { return OverwritableObject.CreateDomainKey(Code); } }

		#endregion

		#region Implementation of IHasSecurityKey

		/// <summary>
		/// The key is computed from FolderId on every read and left out of JSON. The FolderId
		/// setter raises its change notification so that bound consumers re-read it.
		/// </summary>
		[JsonIgnore]
		public override string SecurityKey { get { return OverwritableObject.CreateSecurityKey(FolderId); } }

		#endregion

		/// <summary>
		/// This backing field stays at 0 until a folder is assigned. RequiredField marks FolderId
		/// as a required field.
		/// </summary>
		private int folderId;
		[ReadOnlyForExistingEntity]
		[BrowsableAttribute(false)]
		[RequiredField]
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_Folder")]
		public override int FolderId {
			get { return folderId; }
			// SecurityKey and Folder are both computed from folderId. They are notified after the
			// field is written so that listeners read the new id.
			set {
				if (folderId == value) return;
				folderId = value;
				NotifyOfPropertyChange(nameof(SecurityKey));
				NotifyOfPropertyChange(nameof(Folder));
				NotifyOfPropertyChange(nameof(FolderId));
			}
		}

		/// <summary>
		/// The list folder object, given the folderid property FolderId.
		/// </summary>
		[OverviewField(4, new[] { "DisplayValue" })]
		[JsonIgnore]
		[FieldToken("Field_Folder")]
		public override ListFolder Folder { get { return GetListObject<ListFolder>(FolderId, true); } }

		/// <summary>
		/// Holds the raw sub type name. DomainSubType resolves it through
		/// NorrorelDomainSubType.GetByName on each read.
		/// </summary>
		private string domainSubTypeName;
		/// <summary>
		/// The configurable sub type enum name.
		/// To get the enum use the property DomainSubType.
		/// </summary>
		[RequiredField]
		[ReadOnlyForExistingEntity]
		[AlwaysAvailableField]
		[EnumNameField("DomainSubType")]
		[DatabaseField]
		[FieldToken("Field_Type")]
		public string DomainSubTypeName {
			get { return domainSubTypeName; }
			set {
				// The comparison ignores case. Assigning "abc" while "ABC" is stored is therefore
				// ignored: the stored casing is kept and no notification is raised.
				if (string.Equals(domainSubTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
				domainSubTypeName = value;
				NotifyOfPropertyChange(nameof(DomainSubType));
				NotifyOfPropertyChange(nameof(DomainSubTypeName));
			}
		}
		/// <summary>
		/// The domain sub type, which is the interpretation of DomainSubTypeName.
		/// </summary>
		[OverviewField(10)]
		[FieldToken("Field_Type")]
		[JsonIgnore]
		public NorrorelDomainSubType DomainSubType { get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); } }

		/// <summary>
		/// This is a fixed link to the production order project domain type and is not persisted.
		/// RelatedDomainType returns the same value.
		/// </summary>
		[JsonIgnore]
		public NorrorelDomainType ForDomainType { get { return BestmixDomainType.ProductionOrderProject; } }

		/// <summary>
		/// Null means no default production line is set.
		/// </summary>
		private int? productionLineId;
		/// <summary>The default production line.</summary>
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_ProductionLine")]
		public int? ProductionLineId {
			get { return productionLineId; }
			set {
				// Nullable Equals treats two nulls as equal. Clearing an id that is already null
				// is therefore a no-op, as is assigning 5 when 5 is stored.
				if (productionLineId.Equals(value)) return;
				productionLineId = value;
				NotifyOfPropertyChange(nameof(ProductionLine));
				NotifyOfPropertyChange(nameof(ProductionLineId));
			}
		}
		/// <summary>
		/// The line object is looked up from ProductionLineId on each read and not cached here.
		/// That is why the id setter notifies ProductionLine.
		/// </summary>
		[JsonIgnore] public ListProductionLine ProductionLine { get { return GetListObject<ListProductionLine>(ProductionLineId, true); } }

		/// <summary>
		/// Null means no price list is chosen. IngredientPricelist resolves the id through
		/// GetListObject on each read.
		/// </summary>
		private int? ingredientPricelistId;
		/// <summary>The ingredient price list (supplier ingredients) used for the dependent ingredient prices.</summary>
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_Pricelist")]
		public int? IngredientPricelistId {
			get { return ingredientPricelistId; }
			set {
				if (ingredientPricelistId.Equals(value)) return;
				ingredientPricelistId = value;
				NotifyOfPropertyChange(nameof(IngredientPricelist));
				NotifyOfPropertyChange(nameof(IngredientPricelistId));
			}
		}
		[JsonIgnore] public ListIngredientPricelist IngredientPricelist { get { return GetListObject<ListIngredientPricelist>(IngredientPricelistId, true); } }

		/// <summary>
		/// The setter on the next lines follows the same early-return-then-notify pattern as the
		/// other id setters: it notifies AnimalType before AnimalTypeId.
		/// </summary>
		private int? animalTypeId;
		/// <summary>The animal type.</summary>
		[ProtectedField][DatabaseField]
		[FieldToken("Field_AnimalType")]
		public int? AnimalTypeId {
			get { return animalTypeId; }
			set { if (animalTypeId.Equals(value)) return; animalTypeId = value; NotifyOfPropertyChange(nameof(AnimalType)); NotifyOfPropertyChange(nameof(AnimalTypeId)); }
		}
		[JsonIgnore][FieldToken("Field_AnimalType")]
		public ListAnimalType AnimalType { get { return GetListObject<ListAnimalType>(AnimalTypeId, true); } }

		/// <summary>
		/// The setters of this and the other collections compare instances with object.Equals.
		/// Mutating a collection in place therefore raises no notification from this class; only
		/// assigning a different instance does.
		/// </summary>
		private NutrientSelectionTableSelectionValueCollection nutrientSelectionTables;
		/// <summary>Nutrient selection tables.</summary>
		[DatabaseField, RefMapId(106)]
		public NutrientSelectionTableSelectionValueCollection NutrientSelectionTables {
			get { return nutrientSelectionTables; }
			set {
				if (Equals(nutrientSelectionTables, value)) return;
				nutrientSelectionTables = value;
				NotifyOfPropertyChange(nameof(NutrientSelectionTables));
			}
		}
		/// <summary>
		/// Holds folder ids rather than individual tables, typed as folders by the initializer.
		/// </summary>
		private EntityIdBlobCollection nutrientSelectionTableFolders;
		/// <summary>
		/// Nutrient selection table folders.
		/// </summary>
		[DatabaseField, RefMapId(156)]
		public EntityIdBlobCollection NutrientSelectionTableFolders {
			get { return nutrientSelectionTableFolders; }
			set {
				if (Equals(nutrientSelectionTableFolders, value)) return;
				nutrientSelectionTableFolders = value;
				NotifyOfPropertyChange(nameof(NutrientSelectionTableFolders));
			}
		}

		/// <summary>
		/// Holds the settings object created by the initializer. It is replaced only by assigning a
		/// new instance that is not Equal to the current one.
		/// </summary>
		private ProductionOrderProjectTemplateSettings templateSettings;
		/// <summary>Settings for Production Order Projects based on this template.</summary>
		[DatabaseField, RefMapId(109)]
		public ProductionOrderProjectTemplateSettings TemplateSettings {
			get { return templateSettings; }
			set {
				if (Equals(templateSettings, value)) return;
				templateSettings = value;
				NotifyOfPropertyChange(nameof(TemplateSettings));
			}
		}

		/// <summary>
		/// Created empty by the initializer and stored as a database field.
		/// </summary>
		private ReportDefinitionSelectionValueCollection reportDefinitionSelections;
		/// <summary>Report definition selections.</summary>
		[DatabaseField, RefMapId(110)]
		public ReportDefinitionSelectionValueCollection ReportDefinitionSelections {
			get { return reportDefinitionSelections; }
			set {
				if (Equals(reportDefinitionSelections, value)) return;
				reportDefinitionSelections = value;
				NotifyOfPropertyChange(nameof(ReportDefinitionSelections));
			}
		}

		/// <summary>
		/// SortingMethod resolves this name on each read through
		/// BestmixProductionOrderSortingMethod.GetByName, so the two stay in step without a second
		/// field.
		/// </summary>
		private string sortingMethodName;
		/// <summary>
		/// The configurable sorting method name.
		/// To get the enum use the property SortingMethod.
		/// </summary>
		[DatabaseField]
		[FieldToken("UiLabel_SortingOptions")]
		[RequiredField][EnumNameField("SortingMethod")]
		public string SortingMethodName {
			get { return sortingMethodName; }
			set {
				if (string.Equals(sortingMethodName, value, StringComparison.OrdinalIgnoreCase)) return;
				sortingMethodName = value;
				NotifyOfPropertyChange(nameof(SortingMethod));
				NotifyOfPropertyChange(nameof(SortingMethodName));
			}
		}
		/// <summary>
		/// The NorrorelEnum BestmixProductionOrderSortingMethod, which is the interpretation of the SortingMethodName.
		/// </summary>
		[FieldToken("UiLabel_SortingOptions")]
		[JsonIgnore]
		public BestmixProductionOrderSortingMethod SortingMethod { get { return BestmixProductionOrderSortingMethod.GetByName(SortingMethodName); } }

		/// <summary>
		/// This flag has no DatabaseField attribute and is left out of JSON, so it is lost between
		/// loads and starts as false on each new instance.
		/// </summary>
		private bool showDisplayUnitOnTop = false;
		/// <summary>
		/// Not a domain property, used on the UI. Shows the display unit selection at the top.
		/// </summary>
		[JsonIgnore]
		public bool ShowDisplayUnitOnTop {
			get { return showDisplayUnitOnTop; }
			set {
				if (showDisplayUnitOnTop == value) return;
				showDisplayUnitOnTop = value;
				NotifyOfPropertyChange(nameof(ShowDisplayUnitOnTop));
			}
		}

		/// <summary>
		/// CompositionView resolves this name on each read through GetByName. The setter notifies
		/// CompositionView first.
		/// </summary>
		private string compositionViewName;
		/// <summary>
		/// The configurable composition view name.
		/// To get the enum use the property CompositionView.
		/// </summary>
		[DatabaseField][FieldToken("Field_CompositionView")]
		[RequiredField][EnumNameField("CompositionView")]
		public string CompositionViewName {
			get { return compositionViewName; }
			set {
				if (string.Equals(compositionViewName, value, StringComparison.OrdinalIgnoreCase)) return;
				compositionViewName = value;
				NotifyOfPropertyChange(nameof(CompositionView));
				NotifyOfPropertyChange(nameof(CompositionViewName));
			}
		}
		/// <summary>
		/// The NorrorelEnum CompositionView, which is the interpretation of the CompositionViewName.
		/// </summary>
		[FieldToken("Field_CompositionView")]
		[JsonIgnore]
		public BestmixProductionOrderCompositionView CompositionView { get { return BestmixProductionOrderCompositionView.GetByName(CompositionViewName); } }

		/// <summary>
		/// This is a plain persisted flag with no derived properties, so the setter notifies only
		/// itself.
		/// </summary>
		private bool useProductCompositionAsConstraints;
		/// <summary>
		/// Whether the product compositions are used as constraints.
		/// </summary>
		[DatabaseField][FieldToken("Field_UseProductCompositionAsConstraints")]
		public bool UseProductCompositionAsConstraints {
			get { return useProductCompositionAsConstraints; }
			set {
				if (useProductCompositionAsConstraints == value) return;
				useProductCompositionAsConstraints = value;
				NotifyOfPropertyChange(nameof(UseProductCompositionAsConstraints));
			}
		}

		/// <summary>
		/// The name is required. OptimizationType resolves it through
		/// BestmixFormulaOptimizationType.GetByName.
		/// </summary>
		private string optimizationTypeName;
		[DatabaseField][FieldToken("Field_OptimizationType")][RequiredField][EnumNameField("OptimizationType")]
		public string OptimizationTypeName {
			get { return optimizationTypeName; }
			set {
				if (string.Equals(optimizationTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
				optimizationTypeName = value;
				NotifyOfPropertyChange(nameof(OptimizationType));
				NotifyOfPropertyChange(nameof(OptimizationTypeName));
			}
		}
		[FieldToken("Field_OptimizationType")][JsonIgnore]
		public BestmixFormulaOptimizationType OptimizationType { get { return BestmixFormulaOptimizationType.GetByName(OptimizationTypeName); } }

		/// <summary>
		/// The value is stored as a fraction. VisualAllowedDeviation exposes the same value scaled
		/// by 100 for display and input.
		/// </summary>
		private double? allowedDeviation;
		/// <summary>The allowed deviation.</summary>
		[DatabaseField][FieldToken("Field_AllowedDeviation")]
		public double? AllowedDeviation {
			get { return allowedDeviation; }
			set {
				if (allowedDeviation.Equals(value)) return;
				allowedDeviation = value;
				// Property names are taken from expressions rather than literals. The visual value
				// is notified first because it is computed from AllowedDeviation.
				NotifyOfPropertyChange(OverwritableObject.GetPropertyName<ProductionOrderProjectTemplate>(x => x.VisualAllowedDeviation));
				NotifyOfPropertyChange(OverwritableObject.GetPropertyName<ProductionOrderProjectTemplate>(x => x.AllowedDeviation));
			}
		}
		/// <summary>
		/// Lifted arithmetic keeps null as null in both directions. Setting 2.5 stores 0.025, and
		/// reading multiplies back by 100. The setter compares against the current visual value,
		/// then writes AllowedDeviation, which raises both notifications, and then notifies
		/// VisualAllowedDeviation again.
		/// </summary>
		[FieldToken("Field_AllowedDeviation")][JsonIgnore] public double? VisualAllowedDeviation { get { return AllowedDeviation * 100d; } set { if (VisualAllowedDeviation.Equals(value)) return; AllowedDeviation = value / 100d; NotifyOfPropertyChange(() => VisualAllowedDeviation); } }

		/// <summary>
		/// This collection is read by HasAdditionalExtraInformation and
		/// GetNewExtraInformationStartSequence.
		/// </summary>
		private ExtraGeneralParameterInformationValueCollection extraGeneralParameterInformationValues;
		/// <summary>Additional information of this project, intended to show in reports.</summary>
		[DatabaseField][RefMapId(111)]
		public ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues {
			get { return extraGeneralParameterInformationValues; }
			set {
				if (Equals(extraGeneralParameterInformationValues, value)) return;
				extraGeneralParameterInformationValues = value;
				// HasAdditionalExtraInformation is computed from this collection, so replacing the
				// collection has to refresh it.
				NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
				NotifyOfPropertyChange(nameof(ExtraGeneralParameterInformationValues));
			}
		}
		/// <summary>NOTE: This object does not have extra nutrient information, so return null.</summary>
		[JsonIgnore]
		[RefMapIgnore]
		public ExtraNutrientInformationValueCollection ExtraNutrientInformationValues { get { return null; } }
		
		/// <summary>
		/// This is the second input of HasAdditionalExtraInformation. Its setter notifies that flag
		/// first for the same reason.
		/// </summary>
		private ExtraParameterInformationValueCollection extraParameterInformationValues;
		/// <summary>Additional extra (dynamic) parameter information for this project, intended to show in reports.</summary>
		[DatabaseField][RefMapId(113)]
		public ExtraParameterInformationValueCollection ExtraParameterInformationValues {
			get { return extraParameterInformationValues; }
			set {
				if (Equals(extraParameterInformationValues, value)) return;
				extraParameterInformationValues = value;
				NotifyOfPropertyChange(nameof(HasAdditionalExtraInformation));
				NotifyOfPropertyChange(nameof(ExtraParameterInformationValues));
			}
		}
		/// <summary>
		/// The start sequence is the largest SequenceTotal plus one, using the general collection
		/// only. Totals of 3 and 7 give 8, and DefaultIfEmpty(0) makes an empty collection give 1.
		/// The method needs ExtraGeneralParameterInformationValues to be non-null, as the
		/// initializer leaves it.
		/// </summary>
		public int GetNewExtraInformationStartSequence() { return ExtraGeneralParameterInformationValues.Select(x => x.SequenceTotal).DefaultIfEmpty(0).Max() + 1; }
		/// <summary>
		/// Returns true if any general value has AdditionalTotal set or any parameter value has
		/// Additional set. Two empty collections give false, and the second collection is scanned
		/// only when the first finds nothing.
		/// </summary>
		[JsonIgnore] public bool HasAdditionalExtraInformation { get { return ExtraGeneralParameterInformationValues.Any(ifv => ifv.AdditionalTotal) || ExtraParameterInformationValues.Any(ifv => ifv.Additional); } }
		/// <summary>
		/// These flags are constants for this type and ignore the collections entirely.
		/// </summary>
		[JsonIgnore] public bool HasExtraNutrientInformation { get { return false; } }
		[JsonIgnore] public bool HasExtraParameterInformation { get { return false; } }
		[JsonIgnore] public bool HasConcentrateOption { get { return false; } }

		/// <summary>
		/// Created empty by the initializer.
		/// </summary>
		private ParameterSelectionValueCollection parameterSelections;
		public ParameterSelectionValueCollection ParameterSelections {
			get { return parameterSelections; }
			set {
				if (Equals(parameterSelections, value)) return;
				parameterSelections = value;
				NotifyOfPropertyChange(nameof(ParameterSelections));
			}
		}

		/// <summary>
		/// Null means no equation is linked. Equation resolves the id through GetListObject on each
		/// read.
		/// </summary>
		private int? equationId;
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_Equation")]
		public int? EquationId {
			get { return equationId; }
			set {
				if (equationId.Equals(value)) return;
				equationId = value;
				NotifyOfPropertyChange(nameof(Equation));
				NotifyOfPropertyChange(nameof(EquationId));
			}
		}
		[JsonIgnore] public ListEquation Equation { get { return GetListObject<ListEquation>(EquationId, true); } }

		/// <summary>
		/// A new template starts with the trigger name "No". ExecuteEquationTrigger resolves that
		/// name through ProcisionExecuteEquationTrigger.GetByName.
		/// </summary>
		private string executeEquationTriggerName = "No";
		[DatabaseField]
		[FieldToken("Field_ExecuteEquationUponOptimization")]
		public string ExecuteEquationTriggerName {
			get { return executeEquationTriggerName; }
			set {
				if (string.Equals(executeEquationTriggerName, value, StringComparison.OrdinalIgnoreCase)) return;
				executeEquationTriggerName = value;
				NotifyOfPropertyChange(nameof(ExecuteEquationTrigger));
				NotifyOfPropertyChange(nameof(ExecuteEquationTriggerName));
			}
		}
		
		/// <summary>The trigger on which the equation is executed, which is the interpretation of the ExecuteEquationTriggerName.</summary>
		[JsonIgnore]
		public ProcisionExecuteEquationTrigger ExecuteEquationTrigger { get { return ProcisionExecuteEquationTrigger.GetByName(ExecuteEquationTriggerName); } }

		/// <summary>
		/// This flag starts as false, so an NST is not required until it is set.
		/// </summary>
		private bool mandatoryNst = false;
		/// <summary>Meta data: should the NST be mandatory for a project?</summary>
		[DatabaseField]
		public bool MandatoryNST {
			get { return mandatoryNst; }
			set {
				if (mandatoryNst == value) return;
				mandatoryNst = value;
				NotifyOfPropertyChange(nameof(MandatoryNST));
			}
		}

		[JsonIgnore]
		public NorrorelDomainType RelatedDomainType { get { return BestmixDomainType.ProductionOrderProject; } }

		/// <summary>
		/// No default is given, so the name is null until it is assigned directly or through the
		/// NstSelectionType setter.
		/// </summary>
		private string nstSelectionTypeName;
		/// <summary>
		/// The configurable NST selection type name.
		/// To get the enum use the property NstSelectionType.
		/// </summary>
		[DatabaseField]
		public string NstSelectionTypeName {
			get { return nstSelectionTypeName; }
			set {
				// This case-insensitive guard also applies when NstSelectionType is assigned. That
				// setter writes the enum's Name here, or null for a null enum, before notifying
				// itself again.
				if (string.Equals(nstSelectionTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
				nstSelectionTypeName = value;
				NotifyOfPropertyChange(nameof(NstSelectionType));
				NotifyOfPropertyChange(nameof(NstSelectionTypeName));
			}
		}
		/// <summary>
		/// The NorrorelEnum BestmixNstSelectionType, which is the interpretation of the NstSelectionTypeName.
		/// </summary>
		[JsonIgnore]
		public BestmixNstSelectionType NstSelectionType { get { return NorrorelEnum.GetByName<BestmixNstSelectionType>(NstSelectionTypeName); } set { if (Equals(NstSelectionType, value)) return; NstSelectionTypeName = value == null ? null : value.Name; NotifyOfPropertyChange(nameof(NstSelectionType)); } }


		/// <summary>
		/// Null means no default table is set. DefaultNutrientSelectionTable resolves the id
		/// through GetListObject on each read.
		/// </summary>
		private int? defaultNutrientSelectionTableId;
		/// <summary>Meta data: the default nutrient selection table to choose a NST from.</summary>
		[DatabaseField]
		public int? DefaultNutrientSelectionTableId {
			get { return defaultNutrientSelectionTableId; }
			set {
				if (defaultNutrientSelectionTableId.Equals(value)) return;
				defaultNutrientSelectionTableId = value;
				NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTable));
				NotifyOfPropertyChange(nameof(DefaultNutrientSelectionTableId));
			}
		}
		[JsonIgnore]
		public ListNutrientSelectionTable DefaultNutrientSelectionTable { get { return GetListObject<ListNutrientSelectionTable>(DefaultNutrientSelectionTableId, true); } }

		/// <summary>
		/// Unlike the other name fields, this one has no resolving enum property in this class. Its
		/// setter therefore notifies only NutrientSelectionTypeName.
		/// </summary>
		private string nutrientSelectionTypeName;
		[DatabaseField]
		public string NutrientSelectionTypeName {
			get { return nutrientSelectionTypeName; }
			set {
				if (string.Equals(nutrientSelectionTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
				nutrientSelectionTypeName = value;
				NotifyOfPropertyChange(nameof(NutrientSelectionTypeName));
			}
		}

		/// <summary>
		/// Created empty by the initializer. Like the other collections, it notifies only when a
		/// different instance is assigned.
		/// </summary>
		private NutrientSelectionValueCollection nutrientSelectionValues;
		[DatabaseField, RefMapId(69)]
		public NutrientSelectionValueCollection NutrientSelectionValues {
			get { return nutrientSelectionValues; }
			set {
				if (Equals(nutrientSelectionValues, value)) return;
				nutrientSelectionValues = value;
				NotifyOfPropertyChange(nameof(NutrientSelectionValues));
			}
		}
		/// <summary>
		/// This is a constant false for this type and is left out of JSON.
		/// </summary>
		[JsonIgnore]
		public bool LiquidRecipe { get { return false; } }
	}
}
