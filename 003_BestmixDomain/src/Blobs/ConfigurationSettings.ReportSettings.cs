/*
 * Holds report, analysis and pricing settings as change-notifying properties. Each value is stored
 * under a short JSON key and marked as a database field. Id properties pair with read-only lookups
 * that resolve the id through GetListObject on every read. Name properties pair with enum views
 * that resolve the stored name through GetByName. Every setter returns early when the value is
 * unchanged; otherwise it notifies the derived property and then itself. Derived properties are
 * JsonIgnore, so only the raw ids, names, flags and collections are serialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs {
	public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions {

		/// <summary>
		/// Starts as an empty list, so a new instance holds a list rather than null.
		/// </summary>
		private List<ListTag> m_LinkedListTags = new List<ListTag>();
		/// <summary>
		/// Stores the option's Name string, not the option object, which matches how the other Name
		/// properties persist their choices.
		/// </summary>
		private string m_ImportForecastOnName = BestmixImportForecastOn.VersionOne.Name;
		/// <summary>
		/// Starts empty and uses the default string comparer, so membership is ordinal and
		/// case-sensitive: "A" and "a" count as two entries.
		/// </summary>
		private HashSet<string> m_NameSet = new HashSet<string>();
		
		/// <summary>
		/// Creates every collection up front so a freshly built instance can be read without null
		/// checks; AutoProcessReport, for example, calls Any() on
		/// ReportDefinitionFilePathCollection.
		/// </summary>
		public ConfigurationSettings()
		{
			PostProcessingActions = new PostProcessingActionSettingCollection();
			// AutoProcessReport enumerates this collection, so it must exist before that property
			// is read.
			ReportDefinitionFilePathCollection = new ConfigurationReportDefinitionFilePathCollection();
			MaterialEvaluationIngredientCollection = new ConfigurationMaterialEvaluationIngredientCollection();
			LinkedTags = new ConfigurationTagCollection();
			PostProcessingTabSettings=new TabSettingCollection();
		}

		/// <summary>
		/// Constant key matching DomainKeyField(1), so every instance reports the same key.
		/// JsonIgnore keeps the constant out of the serialized data.
		/// </summary>
		[JsonIgnore]
		[DomainKeyField(1)]
		public int DomainKey => 1;

		/// <summary>
		/// The short JSON key, not the property name, identifies the value in stored data, so
		/// renaming the property is harmless but changing the key would stop existing data from
		/// loading into it.
		/// </summary>
		[JsonProperty("RepLangId")]
		[ProtectedField]
		[FieldToken("Field_ReportLanguage")]
		[DatabaseField]
		public int? ReportLanguageId {
			get { return _reportLanguageId; }
			set {
				// This resolves to object.Equals on boxed nullables, so null equals null and 3
				// equals 3; setting 3 over 3 returns without any notification, while null to 3
				// proceeds.
				if (int.Equals(_reportLanguageId, value))
					return;
				_reportLanguageId = value;
				// The lookup is raised alongside the id because ReportLanguage is computed from
				// ReportLanguageId and has no setter of its own to announce the change.
				NotifyOfPropertyChange("ReportLanguage");
				NotifyOfPropertyChange("ReportLanguageId");
			}
		}

		/// <summary>
		/// Recomputed on each read from the current id, so it never caches a stale object after
		/// ReportLanguageId changes.
		/// </summary>
		[JsonIgnore]
		public ListDataLanguage ReportLanguage => GetListObject<ListDataLanguage>(ReportLanguageId, true);

		[JsonProperty("RepCId")]
		[ProtectedField]
		[FieldToken("Field_ReportCustomer")]
		[DatabaseField]
		public int? ReportCustomerId {
			get { return _reportCustomerId; }
			set {
				// Same boxed nullable comparison as the other id setters: only a real change of
				// value or nullness passes.
				if (int.Equals(_reportCustomerId, value))
					return;
				_reportCustomerId = value;
				// Raised because ReportCustomer is derived from this id.
				NotifyOfPropertyChange("ReportCustomer");
				NotifyOfPropertyChange("ReportCustomerId");
			}
		}

		[JsonIgnore]
		public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId, true);

		[JsonProperty("Remark")]
		[FieldToken("Field_Remark")]
		[DatabaseField]
		public string Remark {
			get { return _remark; }
			set {
				// Ordinal comparison, so a change of letter case alone, such as "abc" to "ABC",
				// counts as a change and raises the notification.
				if (string.Equals(_remark, value, StringComparison.Ordinal))
					return;
				_remark = value;
				NotifyOfPropertyChange("Remark");
			}
		}

		[JsonProperty("APR")]
		[FieldToken("Field_AutoPrintReport")]
		[DatabaseField]
		public bool AutoPrintReport {
			get { return _autoPrintReport; }
			set {
				if (_autoPrintReport == value)
					return;
				_autoPrintReport = value;
				// AutoProcessReport depends on this flag, so it is announced first; without it,
				// views bound to AutoProcessReport would keep an old value.
				NotifyOfPropertyChange("AutoProcessReport");
				NotifyOfPropertyChange("AutoPrintReport");
			}
		}

		/// <summary>
		/// True when auto print is on or at least one report definition path exists. Example:
		/// AutoPrintReport false with one path gives true. Adding or removing a path does not pass
		/// through this file's setters, so no notification for this property comes from here in
		/// that case.
		/// </summary>
		[JsonIgnore]
		public bool AutoProcessReport => AutoPrintReport || ReportDefinitionFilePathCollection.Any();

		[JsonProperty("L1Sort")]
		[DatabaseField]
		[EnumNameField("Level1SortingMethod")]
		public string Level1SortingMethodName {
			get { return _level1SortingMethodName; }
			set {
				// Ordinal comparison of the stored enum name; only an actual text change notifies.
				if (string.Equals(_level1SortingMethodName, value, StringComparison.Ordinal))
					return;
				_level1SortingMethodName = value;
				// The typed Level1SortingMethod is resolved from this name, so it is announced
				// with it.
				NotifyOfPropertyChange("Level1SortingMethod");
				NotifyOfPropertyChange("Level1SortingMethodName");
			}
		}

		[JsonProperty("L2Sort")]
		[DatabaseField]
		[EnumNameField("Level2SortingMethod")]
		public string Level2SortingMethodName {
			get { return _level2SortingMethodName; }
			set {
				if (string.Equals(_level2SortingMethodName, value, StringComparison.Ordinal))
					return;
				_level2SortingMethodName = value;
				NotifyOfPropertyChange("Level2SortingMethod");
				NotifyOfPropertyChange("Level2SortingMethodName");
			}
		}

		/// <summary>
		/// Plain flag with no derived property, so only its own name is raised.
		/// </summary>
		[JsonProperty("L1SortAsc")]
		[DatabaseField]
		public bool IsLevel1SortingAscending {
			get { return _isLevel1SortingAscending; }
			set {
				if (_isLevel1SortingAscending == value)
					return;
				_isLevel1SortingAscending = value;
				NotifyOfPropertyChange("IsLevel1SortingAscending");
			}
		}

		/// <summary>
		/// Direction for the material composition sort, independent of the level sort directions.
		/// </summary>
		[JsonProperty("MCSortAsc")]
		[DatabaseField]
		public bool IsMaterialCompositionSortingAscending {
			get { return _isMaterialCompositionSortingAscending; }
			set {
				if (_isMaterialCompositionSortingAscending == value)
					return;
				_isMaterialCompositionSortingAscending = value;
				NotifyOfPropertyChange("IsMaterialCompositionSortingAscending");
			}
		}

		[JsonProperty("LCSortAsc")]
		[DatabaseField]
		public bool IsLotCompositionSortingAscending {
			get { return _isLotCompositionSortingAscending; }
			set {
				if (_isLotCompositionSortingAscending == value)
					return;
				_isLotCompositionSortingAscending = value;
				NotifyOfPropertyChange("IsLotCompositionSortingAscending");
			}
		}

		[JsonProperty("L2SortAsc")]
		[DatabaseField]
		public bool IsLevel2SortingAscending {
			get { return _isLevel2SortingAscending; }
			set {
				if (_isLevel2SortingAscending == value)
					return;
				_isLevel2SortingAscending = value;
				NotifyOfPropertyChange("IsLevel2SortingAscending");
			}
		}

		/// <summary>
		/// The three print flags that follow are independent; each setter raises only its own name.
		/// </summary>
		[JsonProperty("IPA")]
		[DatabaseField]
		public bool IsPrintAmounts {
			get { return _isPrintAmounts; }
			set {
				if (_isPrintAmounts == value)
					return;
				_isPrintAmounts = value;
				NotifyOfPropertyChange("IsPrintAmounts");
			}
		}

		[JsonProperty("IPAA")]
		[DatabaseField]
		public bool IsPrintAccumulatedAmounts {
			get { return _isPrintAccumulatedAmounts; }
			set {
				if (_isPrintAccumulatedAmounts == value)
					return;
				_isPrintAccumulatedAmounts = value;
				NotifyOfPropertyChange("IsPrintAccumulatedAmounts");
			}
		}

		[JsonProperty("IPT")]
		[DatabaseField]
		public bool IsPrintTotals {
			get { return _isPrintTotals; }
			set {
				if (_isPrintTotals == value)
					return;
				_isPrintTotals = value;
				NotifyOfPropertyChange("IsPrintTotals");
			}
		}

		/// <summary>
		/// Resolved by name on every read, so the typed value always follows
		/// Level1SortingMethodName.
		/// </summary>
		[JsonIgnore]
		public BestmixCompositionReportSortingMethod Level1SortingMethod => BestmixCompositionReportSortingMethod.GetByName(Level1SortingMethodName);

		/// <summary>
		/// Same resolution as level 1, from Level2SortingMethodName.
		/// </summary>
		[JsonIgnore]
		public BestmixCompositionReportSortingMethod Level2SortingMethod => BestmixCompositionReportSortingMethod.GetByName(Level2SortingMethodName);

		/// <summary>
		/// Stores the sorting method as a name string; MaterialCompositionSortingMethod below turns
		/// it back into the typed value.
		/// </summary>
		[JsonProperty("MCSM")]
		[DatabaseField]
		[EnumNameField("MaterialCompositionSortingMethod")]
		public string MaterialCompositionSortingMethodName {
			get { return _materialCompositionSortingMethodName; }
			set {
				if (string.Equals(_materialCompositionSortingMethodName, value, StringComparison.Ordinal))
					return;
				_materialCompositionSortingMethodName = value;
				NotifyOfPropertyChange("MaterialCompositionSortingMethod");
				NotifyOfPropertyChange("MaterialCompositionSortingMethodName");
			}
		}

		[JsonIgnore]
		public BestmixCompositionReportSortingMethod MaterialCompositionSortingMethod => BestmixCompositionReportSortingMethod.GetByName(MaterialCompositionSortingMethodName);

		/// <summary>
		/// Lot composition sorting is stored separately from material composition sorting and has
		/// its own direction flag.
		/// </summary>
		[JsonProperty("LCSM")]
		[DatabaseField]
		[EnumNameField("LotCompositionSortingMethod")]
		public string LotCompositionSortingMethodName {
			get { return _lotCompositionSortingMethodName; }
			set {
				if (string.Equals(_lotCompositionSortingMethodName, value, StringComparison.Ordinal))
					return;
				_lotCompositionSortingMethodName = value;
				NotifyOfPropertyChange("LotCompositionSortingMethod");
				NotifyOfPropertyChange("LotCompositionSortingMethodName");
			}
		}

		[JsonIgnore]
		public BestmixCompositionReportSortingMethod LotCompositionSortingMethod => BestmixCompositionReportSortingMethod.GetByName(LotCompositionSortingMethodName);

		/// <summary>
		/// Kept as a name; CompositionDisplayType resolves it through
		/// BestmixCompositionDisplayType.GetByName.
		/// </summary>
		[JsonProperty("DisplayType")]
		[DatabaseField]
		[EnumNameField("CompositionDisplayType")]
		public string CompositionDisplayTypeName {
			get { return _compositionDisplayTypeName; }
			set {
				if (string.Equals(_compositionDisplayTypeName, value, StringComparison.Ordinal))
					return;
				_compositionDisplayTypeName = value;
				NotifyOfPropertyChange("CompositionDisplayType");
				NotifyOfPropertyChange("CompositionDisplayTypeName");
			}
		}

		[JsonIgnore]
		public BestmixCompositionDisplayType CompositionDisplayType => BestmixCompositionDisplayType.GetByName(CompositionDisplayTypeName);

		/// <summary>
		/// Kept as a name; CompositionLoadingSheetOption resolves it on each read.
		/// </summary>
		[JsonProperty("CLSO")]
		[DatabaseField]
		[EnumNameField("CompositionLoadingSheetOption")]
		public string CompositionLoadingSheetOptionName {
			get { return _compositionLoadingSheetOptionName; }
			set {
				if (string.Equals(_compositionLoadingSheetOptionName, value, StringComparison.Ordinal))
					return;
				_compositionLoadingSheetOptionName = value;
				NotifyOfPropertyChange("CompositionLoadingSheetOption");
				NotifyOfPropertyChange("CompositionLoadingSheetOptionName");
			}
		}

		[JsonIgnore]
		public BestmixCompositionLoadingSheetOption CompositionLoadingSheetOption => BestmixCompositionLoadingSheetOption.GetByName(CompositionLoadingSheetOptionName);

		/// <summary>
		/// Five nutrient selection table ids share this FieldToken value but use distinct JSON
		/// keys; this one is keyed "NstForRec" and drives NutrientSelectionTableForFormula.
		/// </summary>
		[JsonProperty("NstForRec")]
		[ProtectedField]
		[FieldToken("Field_NutrientSelectionTableForEntity")]
		[DatabaseField]
		public int? NutrientSelectionTableForFormulaId {
			get { return _nutrientSelectionTableForFormulaId; }
			set {
				if (int.Equals(_nutrientSelectionTableForFormulaId, value))
					return;
				_nutrientSelectionTableForFormulaId = value;
				NotifyOfPropertyChange("NutrientSelectionTableForFormula");
				NotifyOfPropertyChange("NutrientSelectionTableForFormulaId");
			}
		}
		/// <summary>
		/// Looked up through GetListObject from the id each time it is read.
		/// </summary>
		[JsonIgnore]
		public ListNutrientSelectionTable NutrientSelectionTableForFormula => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableForFormulaId, true);

		/// <summary>
		/// Keyed "NSTFPOI" in JSON; a separate table choice for production orders.
		/// </summary>
		[JsonProperty("NSTFPOI")]
		[ProtectedField]
		[FieldToken("Field_NutrientSelectionTableForEntity")]
		[DatabaseField]
		public int? NutrientSelectionTableForProductionOrderId {
			get { return _nutrientSelectionTableForProductionOrderId; }
			set {
				if (int.Equals(_nutrientSelectionTableForProductionOrderId, value))
					return;
				_nutrientSelectionTableForProductionOrderId = value;
				NotifyOfPropertyChange("NutrientSelectionTableForProductionOrder");
				NotifyOfPropertyChange("NutrientSelectionTableForProductionOrderId");
			}
		}
		[JsonIgnore]
		public ListNutrientSelectionTable NutrientSelectionTableForProductionOrder => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableForProductionOrderId, true);

		/// <summary>
		/// Keyed "NSTFPOP"; independent of the production order table above even though both share
		/// the same FieldToken.
		/// </summary>
		[JsonProperty("NSTFPOP")]
		[ProtectedField]
		[FieldToken("Field_NutrientSelectionTableForEntity")]
		[DatabaseField]
		public int? NutrientSelectionTableForProductionOrderProjectId {
			get { return _nutrientSelectionTableForProductionOrderProjectId; }
			set {
				if (int.Equals(_nutrientSelectionTableForProductionOrderProjectId, value))
					return;
				_nutrientSelectionTableForProductionOrderProjectId = value;
				NotifyOfPropertyChange("NutrientSelectionTableForProductionOrderProject");
				NotifyOfPropertyChange("NutrientSelectionTableForProductionOrderProjectId");
			}
		}
		[JsonIgnore]
		public ListNutrientSelectionTable NutrientSelectionTableForProductionOrderProject => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableForProductionOrderProjectId, true);

		/// <summary>
		/// Keyed "NstForIng"; the table choice for ingredients.
		/// </summary>
		[JsonProperty("NstForIng")]
		[ProtectedField]
		[FieldToken("Field_NutrientSelectionTableForEntity")]
		[DatabaseField]
		public int? NutrientSelectionTableForIngredientId {
			get { return _nutrientSelectionTableForIngredientId; }
			set {
				if (int.Equals(_nutrientSelectionTableForIngredientId, value))
					return;
				_nutrientSelectionTableForIngredientId = value;
				NotifyOfPropertyChange("NutrientSelectionTableForIngredient");
				NotifyOfPropertyChange("NutrientSelectionTableForIngredientId");
			}
		}
		[JsonIgnore]
		public ListNutrientSelectionTable NutrientSelectionTableForIngredient => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableForIngredientId, true);

		/// <summary>
		/// Keyed "NstForLot"; the table choice for lots.
		/// </summary>
		[JsonProperty("NstForLot")]
		[ProtectedField]
		[FieldToken("Field_NutrientSelectionTableForEntity")]
		[DatabaseField]
		public int? NutrientSelectionTableForLotId {
			get { return _nutrientSelectionTableForLotId; }
			set {
				if (int.Equals(_nutrientSelectionTableForLotId, value))
					return;
				_nutrientSelectionTableForLotId = value;
				NotifyOfPropertyChange("NutrientSelectionTableForLot");
				NotifyOfPropertyChange("NutrientSelectionTableForLotId");
			}
		}

		[JsonIgnore]
		public ListNutrientSelectionTable NutrientSelectionTableForLot => GetListObject<ListNutrientSelectionTable>(NutrientSelectionTableForLotId, true);

		/// <summary>
		/// Same id-plus-lookup pattern; AnimalType is raised with the id because it is derived from
		/// it.
		/// </summary>
		[JsonProperty("AT")]
		[ProtectedField]
		[FieldToken("Field_AnimalType")]
		[DatabaseField]
		public int? AnimalTypeId {
			get { return _animalTypeId; }
			set {
				if (int.Equals(_animalTypeId, value))
					return;
				_animalTypeId = value;
				NotifyOfPropertyChange("AnimalType");
				NotifyOfPropertyChange("AnimalTypeId");
			}
		}

		[JsonIgnore]
		public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

		/// <summary>
		/// Persisted as a name under the short key "Abn"; AnalysisBase resolves it as a
		/// BestmixFormulaNutrientValueType.
		/// </summary>
		[JsonProperty("Abn")]
		[DatabaseField]
		[FieldToken("Field_AnalysisBase")]
		[EnumNameField("BestmixFormulaNutrientValueType")]
		public string AnalysisBaseName {
			get { return _analysisBaseName; }
			set {
				if (string.Equals(_analysisBaseName, value, StringComparison.Ordinal))
					return;
				_analysisBaseName = value;
				NotifyOfPropertyChange("AnalysisBase");
				NotifyOfPropertyChange("AnalysisBaseName");
			}
		}

		/// <summary>
		/// Recomputed from AnalysisBaseName on every read.
		/// </summary>
		[JsonIgnore]
		public BestmixFormulaNutrientValueType AnalysisBase => BestmixFormulaNutrientValueType.GetByName(AnalysisBaseName);

		/// <summary>
		/// The three nutrient visibility flags below are separate switches; setting one does not
		/// touch the others.
		/// </summary>
		[JsonProperty("ShowNC")]
		[DatabaseField]
		[FieldToken("Field_ShowNutrientsWithConstraints")]
		public bool ShowNutrientWithConstraints {
			get { return _showNutrientWithConstraints; }
			set {
				if (_showNutrientWithConstraints == value)
					return;
				_showNutrientWithConstraints = value;
				NotifyOfPropertyChange("ShowNutrientWithConstraints");
			}
		}

		[JsonProperty("ShowV")]
		[DatabaseField]
		[FieldToken("Field_ShowNutrientsWithValues")]
		public bool ShowNutrientWithValues {
			get { return _showNutrientWithValues; }
			set {
				if (_showNutrientWithValues == value)
					return;
				_showNutrientWithValues = value;
				NotifyOfPropertyChange("ShowNutrientWithValues");
			}
		}

		[JsonProperty("ShowRV")]
		[DatabaseField]
		[FieldToken("Field_ShowNutrientsWithReferenceValues")]
		public bool ShowNutrientWithReferenceValues {
			get { return _showNutrientWithReferenceValues; }
			set {
				if (_showNutrientWithReferenceValues == value)
					return;
				_showNutrientWithReferenceValues = value;
				NotifyOfPropertyChange("ShowNutrientWithReferenceValues");
			}
		}

		/// <summary>
		/// Uses object.Equals, so assigning the same collection instance is a no-op. Editing the
		/// collection's contents in place goes through no setter here, so no ReportParameters
		/// notification is raised from here.
		/// </summary>
		[JsonProperty("RepParams")]
		[DatabaseField]
		public ParameterValueCollection ReportParameters {
			get { return _reportParameters; }
			set {
				if (Equals(_reportParameters, value))
					return;
				_reportParameters = value;
				NotifyOfPropertyChange("ReportParameters");
			}
		}

		/// <summary>
		/// Two spreadsheet definition ids share the "Field_SpreadsheetDefinition" token; this one
		/// is keyed "SD".
		/// </summary>
		[JsonProperty("SD")]
		[ProtectedField]
		[FieldToken("Field_SpreadsheetDefinition")]
		[DatabaseField]
		public int? SpreadsheetDefinitionId {
			get { return _spreadsheetDefinitionId; }
			set {
				if (int.Equals(_spreadsheetDefinitionId, value))
					return;
				_spreadsheetDefinitionId = value;
				NotifyOfPropertyChange("SpreadsheetDefinition");
				NotifyOfPropertyChange("SpreadsheetDefinitionId");
			}
		}

		[JsonIgnore]
		public ListSpreadsheetDefinition SpreadsheetDefinition => GetListObject<ListSpreadsheetDefinition>(SpreadsheetDefinitionId, true);

		/// <summary>
		/// Keyed "RpcSD"; chosen separately from SpreadsheetDefinitionId for recipe price
		/// calculation.
		/// </summary>
		[JsonProperty("RpcSD")]
		[ProtectedField]
		[FieldToken("Field_SpreadsheetDefinition")]
		[DatabaseField]
		public int? RecipePriceCalculationSpreadsheetDefinitionId {
			get { return _recipePriceCalculationSpreadsheetDefinitionId; }
			set {
				if (int.Equals(_recipePriceCalculationSpreadsheetDefinitionId, value))
					return;
				_recipePriceCalculationSpreadsheetDefinitionId = value;
				NotifyOfPropertyChange("RecipePriceCalculationSpreadsheetDefinition");
				NotifyOfPropertyChange("RecipePriceCalculationSpreadsheetDefinitionId");
			}
		}

		/// <summary>
		/// Resolved from RecipePriceCalculationSpreadsheetDefinitionId on each read.
		/// </summary>
		[JsonIgnore]
		public ListSpreadsheetDefinition RecipePriceCalculationSpreadsheetDefinition => GetListObject<ListSpreadsheetDefinition>(RecipePriceCalculationSpreadsheetDefinitionId, true);

		/// <summary>
		/// Stored as a name; ProductUsePricesOption below resolves it through GetByName.
		/// </summary>
		[JsonProperty("PUPO")]
		[FieldToken("Field_UsePrices")]
		[EnumNameField("ProductUsePricesOption")]
		[DatabaseField]
		public string ProductUsePricesOptionName {
			get { return _productUsePricesOptionName; }
			set {
				if (string.Equals(_productUsePricesOptionName, value, StringComparison.Ordinal))
					return;
				_productUsePricesOptionName = value;
				NotifyOfPropertyChange("ProductUsePricesOption");
				NotifyOfPropertyChange("ProductUsePricesOptionName");
			}
		}

		[JsonIgnore]
		public BestmixProductUsePricesOption ProductUsePricesOption => BestmixProductUsePricesOption.GetByName(ProductUsePricesOptionName);

		/// <summary>
		/// Unlike the other id properties in this file, it carries no ProtectedField attribute.
		/// </summary>
		[JsonProperty("PL")]
		[FieldToken("Field_Pricelist")]
		[DatabaseField]
		public int? PriceListId {
			get { return _priceListId; }
			set {
				if (int.Equals(_priceListId, value))
					return;
				_priceListId = value;
				NotifyOfPropertyChange("PriceList");
				NotifyOfPropertyChange("PriceListId");
			}
		}

		/// <summary>
		/// Looked up as a ListIngredientPricelist from PriceListId on every read.
		/// </summary>
		[JsonIgnore]
		public ListIngredientPricelist PriceList => GetListObject<ListIngredientPricelist>(PriceListId, true);
	}
}
