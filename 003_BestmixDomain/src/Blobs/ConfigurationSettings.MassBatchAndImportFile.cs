/*
 * Holds the mass-batch post-processing and import-file options of the configuration blob as
 * change-notifying properties that are serialized to JSON and marked as database fields. Every
 * setter follows one pattern: compare with the backing field, return early when nothing changed,
 * store the value, then raise change notifications. Integer id properties point at list objects,
 * and a JsonIgnore companion resolves each id with GetListObject on every read. String name
 * properties are turned into typed values with GetByName in the same way. Only ids and names are
 * stored, never the resolved objects.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
	{
		#region Properties
		
		/// <summary>
		/// The short JsonProperty names are the keys written into the stored blob JSON. Newtonsoft
		/// matches keys by name, so renaming one leaves values saved under the old key unread.
		/// </summary>
		[JsonProperty("PPMBSSaIP")]
		[DatabaseField]
		public bool PPMBSubSaveAsIngredientPrice 
		{
			get => _pPMBSubSaveAsIngredientPrice;
			set
			{
				// The early return means assigning the current value raises no notification. This
				// keeps repeated UI bindings or reloads from firing redundant change events.
				if (_pPMBSubSaveAsIngredientPrice == value)
					return;
				_pPMBSubSaveAsIngredientPrice = value;
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPrice);
			}
		}
		
		/// <summary>
		/// Nullable id: null means no price list is chosen, and the companion property then
		/// resolves from a null id.
		/// </summary>
		[JsonProperty("PPMBSSaiPL")]
		[ProtectedField]
		[FieldToken("Field_Pricelist")]
        [DatabaseField]
		public int? PPMBSubSaveAsIngredientPriceListId 
		{
			get => _pPMBSubSaveAsIngredientPriceListId;
			set 
			{
				// Lifted int? equality treats null == null as equal and null vs 5 as different.
				// Clearing an already empty id is therefore a no-op, while clearing a set id
				// notifies.
				if (_pPMBSubSaveAsIngredientPriceListId == value) return;
				_pPMBSubSaveAsIngredientPriceListId = value; 
				// The resolved object is notified before the id because its getter derives from
				// the id. Listeners re-reading it therefore see the list object for the new id
				// rather than a stale one.
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPriceList);
				NotifyOfPropertyChange(() => PPMBSubSaveAsIngredientPriceListId);
			}
		}
		
		/// <summary>
		/// JsonIgnore keeps the resolved object out of the blob, so only the id is persisted.
		/// GetListObject is called on each get, so nothing is cached here and the result always
		/// follows the current id.
		/// </summary>
		[JsonIgnore]
		public ListIngredientPricelist PPMBSubSaveAsIngredientPriceList => GetListObject<ListIngredientPricelist>(PPMBSubSaveAsIngredientPriceListId);
		
		/// <summary>
		/// The boolean switches below have no linked id and notify only themselves.
		/// </summary>
		[JsonProperty("PPMBRGR")]
		[DatabaseField]
		public bool PPMBRecipeGenerateReports 
		{
			get => _pPMBRecipeGenerateReports;
			set
			{
				if (_pPMBRecipeGenerateReports == value)
					return;
				_pPMBRecipeGenerateReports = value;
				NotifyOfPropertyChange(() => PPMBRecipeGenerateReports);
			}
		}
		
		[JsonProperty("PPMBSRGR")]
		[DatabaseField]
		public bool PPMBSubRecipeGenerateReports 
		{
			get => _pPMBSubRecipeGenerateReports;
			set
			{
				if (_pPMBSubRecipeGenerateReports == value)
					return;
				_pPMBSubRecipeGenerateReports = value;
				NotifyOfPropertyChange(() => PPMBSubRecipeGenerateReports);
			}
		}
		
		[JsonProperty("PPMBRGPR")]
		[DatabaseField]
		public bool PPMBRecipeGeneratePricesReport 
		{
			get => _pPMBRecipeGeneratePricesReport;
			set
			{
				if (_pPMBRecipeGeneratePricesReport == value)
					return;
				_pPMBRecipeGeneratePricesReport = value;
				NotifyOfPropertyChange(() => PPMBRecipeGeneratePricesReport);
			}
		}
		
		/// <summary>
		/// This is the first of three ids resolved as ListConfiguration that share the
		/// Field_ReportConfiguration token. The other two are the consumption report and the
		/// multiblend export configuration.
		/// </summary>
		[JsonProperty("RPRepC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? RecipePricesReportConfigurationId 
		{
			get => _recipePricesReportConfigurationId;
			set 
			{
				if (_recipePricesReportConfigurationId == value) return;
				_recipePricesReportConfigurationId = value; 
				NotifyOfPropertyChange(() => RecipePricesReportConfiguration);
				NotifyOfPropertyChange(() => RecipePricesReportConfigurationId);
			}
		}
		
		/// <summary>
		/// This getter is recomputed from RecipePricesReportConfigurationId each time, so it is
		/// null-driven by that id rather than stored separately.
		/// </summary>
		[JsonIgnore]
		public ListConfiguration RecipePricesReportConfiguration => GetListObject<ListConfiguration>(RecipePricesReportConfigurationId);
		
		[JsonProperty("PPMBRGCR")]
		[DatabaseField]
		public bool PPMBRecipeGenerateConsumptionReport 
		{
			get => _pPMBRecipeGenerateConsumptionReport;
			set
			{
				if (_pPMBRecipeGenerateConsumptionReport == value)
					return;
				_pPMBRecipeGenerateConsumptionReport = value;
				NotifyOfPropertyChange(() => PPMBRecipeGenerateConsumptionReport);
			}
		}
		
		[JsonProperty("RCRepC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? RecipeConsumptionReportConfigurationId 
		{
			get => _recipeConsumptionReportConfigurationId;
			set 
			{
				if (_recipeConsumptionReportConfigurationId == value) return;
				_recipeConsumptionReportConfigurationId = value; 
				NotifyOfPropertyChange(() => RecipeConsumptionReportConfiguration);
				NotifyOfPropertyChange(() => RecipeConsumptionReportConfigurationId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration RecipeConsumptionReportConfiguration => GetListObject<ListConfiguration>(RecipeConsumptionReportConfigurationId);
		
		/// <summary>
		/// This flag and PPMBExportMultiblendProjectConfigurationId are independent properties, and
		/// setting one does not change or notify the other.
		/// </summary>
		[JsonProperty("PPMBEMP")]
		[DatabaseField]
		public bool PPMBExportMultiblendProject 
		{
			get => _pPMBExportMultiblendProject;
			set
			{
				if (_pPMBExportMultiblendProject == value)
					return;
				_pPMBExportMultiblendProject = value;
				NotifyOfPropertyChange(() => PPMBExportMultiblendProject);
			}
		}
		
		[JsonProperty("PPMBEMPC")]
		[ProtectedField]
		[FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
		public int? PPMBExportMultiblendProjectConfigurationId 
		{
			get => _pPMBExportMultiblendProjectConfigurationId;
			set 
			{
				if (_pPMBExportMultiblendProjectConfigurationId == value) return;
				_pPMBExportMultiblendProjectConfigurationId = value; 
				NotifyOfPropertyChange(() => PPMBExportMultiblendProjectConfiguration);
				NotifyOfPropertyChange(() => PPMBExportMultiblendProjectConfigurationId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration PPMBExportMultiblendProjectConfiguration => GetListObject<ListConfiguration>(PPMBExportMultiblendProjectConfigurationId);
		
		/// <summary>
		/// The recipe and sub-recipe save-price flags are kept as separate fields, and each
		/// notifies only itself.
		/// </summary>
		[JsonProperty("PPMBSRP")]
		[DatabaseField]
		public bool PPMBSaveRecipePrice 
		{
			get => _pPMBSaveRecipePrice;
			set
			{
				if (_pPMBSaveRecipePrice == value)
					return;
				_pPMBSaveRecipePrice = value;
				NotifyOfPropertyChange(() => PPMBSaveRecipePrice);
			}
		}
		
		[JsonProperty("PPMBSSRP")]
		[DatabaseField]
		public bool PPMBSaveSubRecipePrice 
		{
			get => _pPMBSaveSubRecipePrice;
			set
			{
				if (_pPMBSaveSubRecipePrice == value)
					return;
				_pPMBSaveSubRecipePrice = value;
				NotifyOfPropertyChange(() => PPMBSaveSubRecipePrice);
			}
		}
		
		/// <summary>
		/// These report-definition ids carry the Field_ReportDefinition token, but their companions
		/// resolve through GetListObject&lt;ListConfiguration&gt;, the same list type as the report
		/// configurations above.
		/// </summary>
		[JsonProperty("PPMBRRD")]
		[ProtectedField]
		[FieldToken("Field_ReportDefinition")]
        [DatabaseField]
		public int? RecipeReportDefinitionId 
		{
			get => _recipeReportDefinitionId;
			set 
			{
				if (_recipeReportDefinitionId == value) return;
				_recipeReportDefinitionId = value; 
				NotifyOfPropertyChange(() => RecipeReportDefinition);
				NotifyOfPropertyChange(() => RecipeReportDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration RecipeReportDefinition => GetListObject<ListConfiguration>(RecipeReportDefinitionId);
		
		[JsonProperty("PPMBSRRD")]
		[ProtectedField]
		[FieldToken("Field_ReportDefinition")]
        [DatabaseField]
		public int? SubRecipeReportDefinitionId 
		{
			get => _subRecipeReportDefinitionId;
			set 
			{
				if (_subRecipeReportDefinitionId == value) return;
				_subRecipeReportDefinitionId = value; 
				NotifyOfPropertyChange(() => SubRecipeReportDefinition);
				NotifyOfPropertyChange(() => SubRecipeReportDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListConfiguration SubRecipeReportDefinition => GetListObject<ListConfiguration>(SubRecipeReportDefinitionId);
		
		/// <summary>
		/// Three ids below resolve as ListRecipePricelist: the recipe price list, the sub-recipe
		/// price list and the post-processing price list. Each keeps its own backing field and
		/// notifications.
		/// </summary>
		[JsonProperty("PPMBRPLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PPMBRecipePriceListId 
		{
			get => _pPMBRecipePriceListId;
			set 
			{
				if (_pPMBRecipePriceListId == value) return;
				_pPMBRecipePriceListId = value; 
				NotifyOfPropertyChange(() => PPMBRecipePriceList);
				NotifyOfPropertyChange(() => PPMBRecipePriceListId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PPMBRecipePriceList => GetListObject<ListRecipePricelist>(PPMBRecipePriceListId);
		
		[JsonProperty("PPMBSRPLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PPMBSubRecipePriceListId 
		{
			get => _pPMBSubRecipePriceListId;
			set 
			{
				if (_pPMBSubRecipePriceListId == value) return;
				_pPMBSubRecipePriceListId = value; 
				NotifyOfPropertyChange(() => PPMBSubRecipePriceList);
				NotifyOfPropertyChange(() => PPMBSubRecipePriceListId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PPMBSubRecipePriceList => GetListObject<ListRecipePricelist>(PPMBSubRecipePriceListId);
		
		[JsonProperty("PPPRLI")]
		[ProtectedField]
		[FieldToken("Field_RecipePricelist")]
        [DatabaseField]
		public int? PostProcessingRecipePricelistId 
		{
			get => _postProcessingRecipePricelistId;
			set 
			{
				if (_postProcessingRecipePricelistId == value) return;
				_postProcessingRecipePricelistId = value; 
				NotifyOfPropertyChange(() => PostProcessingRecipePricelist);
				NotifyOfPropertyChange(() => PostProcessingRecipePricelistId);
			}
		}
		
		[JsonIgnore]
		public ListRecipePricelist PostProcessingRecipePricelist => GetListObject<ListRecipePricelist>(PostProcessingRecipePricelistId);
		
		/// <summary>
		/// Enum values are persisted by name as strings, and EnumNameField links each string to its
		/// typed counterpart property.
		/// </summary>
		[JsonProperty("PPMBAnaM")]
		[EnumNameField("PPMBAnalysisMode")]
        [DatabaseField]
		public string PPMBAnalysisModeName 
		{
			get => _pPMBAnalysisModeName;
			set
			{
				// Ordinal comparison makes the check exact and case-sensitive: "Price" and "price"
				// count as different names and trigger notifications.
				if (string.Equals(_pPMBAnalysisModeName, value, StringComparison.Ordinal))
					return;
				_pPMBAnalysisModeName = value;
				// The typed mode is notified together with the name because PPMBAnalysisMode is
				// computed from PPMBAnalysisModeName on each read.
				NotifyOfPropertyChange(() => PPMBAnalysisMode);
				NotifyOfPropertyChange(() => PPMBAnalysisModeName);
			}
		}
		
		/// <summary>
		/// The typed value is resolved from the stored string through
		/// BestmixIngredientSaveAs.GetByName on every get. Changing the name is therefore the only
		/// way to change the mode.
		/// </summary>
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBAnalysisMode => BestmixIngredientSaveAs.GetByName(PPMBAnalysisModeName);
		
		/// <summary>
		/// The price mode uses the same BestmixIngredientSaveAs type as the analysis mode, but it
		/// is stored under its own name string.
		/// </summary>
		[JsonProperty("PPMBPrM")]
		[EnumNameField("PPMBPriceMode")]
        [DatabaseField]
		public string PPMBPriceModeName 
		{
			get => _pPMBPriceModeName;
			set
			{
				if (string.Equals(_pPMBPriceModeName, value, StringComparison.Ordinal))
					return;
				_pPMBPriceModeName = value;
				NotifyOfPropertyChange(() => PPMBPriceMode);
				NotifyOfPropertyChange(() => PPMBPriceModeName);
			}
		}
		
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBPriceMode => BestmixIngredientSaveAs.GetByName(PPMBPriceModeName);
		
		/// <summary>
		/// The sub-recipe analysis and price modes mirror the recipe-level pair, with separate
		/// names, keys and notifications.
		/// </summary>
		[JsonProperty("PPMBSubAnaM")]
		[EnumNameField("PPMBSubAnalysisMode")]
        [DatabaseField]
		public string PPMBSubAnalysisModeName 
		{
			get => _pPMBSubAnalysisModeName;
			set
			{
				if (string.Equals(_pPMBSubAnalysisModeName, value, StringComparison.Ordinal))
					return;
				_pPMBSubAnalysisModeName = value;
				NotifyOfPropertyChange(() => PPMBSubAnalysisMode);
				NotifyOfPropertyChange(() => PPMBSubAnalysisModeName);
			}
		}
		
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBSubAnalysisMode => BestmixIngredientSaveAs.GetByName(PPMBSubAnalysisModeName);
		
		[JsonProperty("PPMBSubPrM")]
		[EnumNameField("PPMBSubPriceMode")]
        [DatabaseField]
		public string PPMBSubPriceModeName 
		{
			get => _pPMBSubPriceModeName;
			set
			{
				if (string.Equals(_pPMBSubPriceModeName, value, StringComparison.Ordinal))
					return;
				_pPMBSubPriceModeName = value;
				NotifyOfPropertyChange(() => PPMBSubPriceMode);
				NotifyOfPropertyChange(() => PPMBSubPriceModeName);
			}
		}
		
		/// <summary>
		/// The collection is persisted whole under "PPMBps", and unlike the id properties it has no
		/// resolved companion.
		/// </summary>
		[DatabaseField]
		[JsonProperty("PPMBps")]
		public PostProcessingMultiblendProductSettingsCollection PostProcessingMultiblendProductSettings 
		{
			get => _postProcessingMultiblendProductSettings;
			set
			{
				// object.Equals is null-safe and uses the collection's own Equals. Assigning the
				// same instance is a no-op, and changing items inside the existing collection
				// raises nothing from this setter.
				if (Equals(_postProcessingMultiblendProductSettings, value)) return;
				_postProcessingMultiblendProductSettings = value;
				NotifyOfPropertyChange(() => PostProcessingMultiblendProductSettings);
			}
		}
		
		/// <summary>
		/// This getter is derived from PPMBSubPriceModeName, whose setter already notifies it.
		/// </summary>
		[JsonIgnore]
		public BestmixIngredientSaveAs PPMBSubPriceMode => BestmixIngredientSaveAs.GetByName(PPMBSubPriceModeName);
		
		/// <summary>
		/// The task definition id resolves through ListTaskDefinition, and its companion is
		/// notified before the id, like the other id properties.
		/// </summary>
		[JsonProperty("PPMBT")]
		[ProtectedField]
		[FieldToken("Field_TaskDefinition")]
        [DatabaseField]
		public int? PPMBTaskDefinitionId 
		{
			get => _pPMBTaskDefinitionId;
			set 
			{
				if (_pPMBTaskDefinitionId == value) return;
				_pPMBTaskDefinitionId = value; 
				NotifyOfPropertyChange(() => PPMBTaskDefinition);
				NotifyOfPropertyChange(() => PPMBTaskDefinitionId);
			}
		}
		
		[JsonIgnore]
		public ListTaskDefinition PPMBTaskDefinition => GetListObject<ListTaskDefinition>(PPMBTaskDefinitionId);
		
		/// <summary>
		/// This flag is serialized under "WI" but carries no DatabaseField attribute, unlike the
		/// properties around it.
		/// </summary>
		[JsonProperty("WI")]
		public bool TaskDefinitionImport 
		{
			get => _taskDefinitionImport;
			set
			{
				if (_taskDefinitionImport == value)
					return;
				_taskDefinitionImport = value;
				NotifyOfPropertyChange(() => TaskDefinitionImport);
			}
		}
		
		/// <summary>
		/// A null value here means no ingredient template is selected. The companion then resolves
		/// from a null id through ListIngredientTemplate.
		/// </summary>
		[JsonProperty("TFNI")]
		[ProtectedField]
		[FieldToken("UiLabel_TemplateForNewIngredients")]
        [DatabaseField]
		public int? TemplateForNewIngredientsId 
		{
			get => _templateForNewIngredientsId;
			set 
			{
				if (_templateForNewIngredientsId == value) return;
				_templateForNewIngredientsId = value; 
				NotifyOfPropertyChange(() => TemplateForNewIngredients);
				NotifyOfPropertyChange(() => TemplateForNewIngredientsId);
			}
		}
		
		[JsonIgnore]
		public ListIngredientTemplate TemplateForNewIngredients => GetListObject<ListIngredientTemplate>(TemplateForNewIngredientsId);
		
		/// <summary>
		/// EnumNameField uses nameof here, so renaming ImportFileLayout keeps the link, whereas the
		/// string literals on the PPMB mode properties do not follow a rename.
		/// </summary>
		[JsonProperty("ILayout")]
		[DatabaseField]
		[EnumNameField(nameof(ImportFileLayout))]
		public string ImportFileLayoutName 
		{
			get => _importFileLayoutName;
			set
			{
				if (string.Equals(_importFileLayoutName, value, StringComparison.Ordinal))
					return;
				_importFileLayoutName = value;
				// Changing the layout name also notifies MapToAllLanguagesIfEntityNew, because
				// that property depends on the chosen layout. Its listeners are refreshed in the
				// same step as the typed layout.
				NotifyOfPropertyChange(() => ImportFileLayout);
				NotifyOfPropertyChange(() => MapToAllLanguagesIfEntityNew);
				NotifyOfPropertyChange(() => ImportFileLayoutName);
			}
		}
		
		/// <summary>
		/// The typed layout is looked up by name with BestmixImportExportFileLayoutType.GetByName
		/// on each read, so it always follows ImportFileLayoutName.
		/// </summary>
		[JsonIgnore]
		public BestmixImportExportFileLayoutType ImportFileLayout => BestmixImportExportFileLayoutType.GetByName(ImportFileLayoutName);
		
		/// <summary>
		/// The import file is kept as a plain string, and no path check or lookup happens in this
		/// setter.
		/// </summary>
		[JsonProperty("IFile")]
		[FieldToken("UiLabel_ImportFile")]
        [DatabaseField]
		public string ImportFile 
		{
			get => _importFile;
			set
			{
				// Ordinal equality means a change only in letter case, such as "A.csv" to "a.csv",
				// still counts as a change and notifies.
				if (string.Equals(_importFile, value, StringComparison.Ordinal))
					return;
				_importFile = value;
				NotifyOfPropertyChange(() => ImportFile);
			}
		}
		
		/// <summary>
		/// The currency id resolves through ListUnit, the same list type as the three weight units
		/// below. Each of the four keeps its own id and notifications.
		/// </summary>
		[JsonProperty("ICur")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_CurrencyInFile")]
		public int? ImportCurrencyId 
		{
			get => _importCurrencyId;
			set 
			{
				if (_importCurrencyId == value) return;
				_importCurrencyId = value; 
				NotifyOfPropertyChange(() => ImportCurrency);
				NotifyOfPropertyChange(() => ImportCurrencyId);
			}
		}
		
		/// <summary>
		/// The currency is resolved on every get from ImportCurrencyId and is not serialized.
		/// </summary>
		[JsonIgnore]
		public ListUnit ImportCurrency => GetListObject<ListUnit>(ImportCurrencyId);
		
		[JsonProperty("IWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_WeightUnitInFile")]
		public int? ImportWeightUnitId 
		{
			get => _importWeightUnitId;
			set 
			{
				if (_importWeightUnitId == value) return;
				_importWeightUnitId = value; 
				NotifyOfPropertyChange(() => ImportWeightUnit);
				NotifyOfPropertyChange(() => ImportWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportWeightUnit => GetListObject<ListUnit>(ImportWeightUnitId);
		
		[JsonProperty("IPWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_PriceWeightUnitInFile")]
		public int? ImportPriceWeightUnitId 
		{
			get => _importPriceWeightUnitId;
			set 
			{
				if (_importPriceWeightUnitId == value) return;
				_importPriceWeightUnitId = value; 
				NotifyOfPropertyChange(() => ImportPriceWeightUnit);
				NotifyOfPropertyChange(() => ImportPriceWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportPriceWeightUnit => GetListObject<ListUnit>(ImportPriceWeightUnitId);
		
		[JsonProperty("ICWU")]
		[DatabaseField]
		[ProtectedField]
		[FieldToken("UiLabel_ConsumptionWeightUnitInFile")]
		public int? ImportConsumptionWeightUnitId 
		{
			get => _importConsumptionWeightUnitId;
			set 
			{
				if (_importConsumptionWeightUnitId == value) return;
				_importConsumptionWeightUnitId = value; 
				NotifyOfPropertyChange(() => ImportConsumptionWeightUnit);
				NotifyOfPropertyChange(() => ImportConsumptionWeightUnitId);
			}
		}
		
		[JsonIgnore]
		public ListUnit ImportConsumptionWeightUnit => GetListObject<ListUnit>(ImportConsumptionWeightUnitId);
		
		/// <summary>
		/// The JSON key "INewIP" and the field token refer to creating a new ingredient price list,
		/// while the property itself is named ImportCreateNew.
		/// </summary>
		[JsonProperty("INewIP")]
        [FieldToken("UiLabel_CreateNewIngredientPriceList")]
        [DatabaseField]
		public bool ImportCreateNew 
		{
			get => _importCreateNew;
			set
			{
				if (_importCreateNew == value)
					return;
				_importCreateNew = value;
				NotifyOfPropertyChange(() => ImportCreateNew);
			}
		}
		
		/// <summary>
		/// These two delete flags are independent booleans. Setting one neither clears nor notifies
		/// the other.
		/// </summary>
		[JsonProperty("DAVBU")]
		[FieldToken("UiLabel_DeleteAnalysisValuesBeforeUpdate")]
        [DatabaseField]
		public bool DeleteAnalysisValuesBeforeUpdate 
		{
			get => _deleteAnalysisValuesBeforeUpdate;
			set
			{
				if (_deleteAnalysisValuesBeforeUpdate == value)
					return;
				_deleteAnalysisValuesBeforeUpdate = value;
				NotifyOfPropertyChange(() => DeleteAnalysisValuesBeforeUpdate);
			}
		}
		
		/// <summary>
		/// This follows the same guard-assign-notify steps as DeleteAnalysisValuesBeforeUpdate,
		/// under its own key "DALVBU".
		/// </summary>
		[JsonProperty("DALVBU")]
		[FieldToken("UiLabel_DeleteAllergenValuesBeforeUpdate")]
        [DatabaseField]
		public bool DeleteAllergenValuesBeforeUpdate 
		{
			get => _deleteAllergenValuesBeforeUpdate;
			set
			{
				if (_deleteAllergenValuesBeforeUpdate == value)
					return;
				_deleteAllergenValuesBeforeUpdate = value;
				NotifyOfPropertyChange(() => DeleteAllergenValuesBeforeUpdate);
			}
		}
		
		#endregion Properties
	}
}
