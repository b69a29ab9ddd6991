/*
 * Holds the import/export, consumption-print, recipe-print and data options of the
 * ConfigurationSettings blob as change-tracked properties. Every setter compares the new value
 * with its backing field and returns early when they are equal. Otherwise it stores the value and
 * raises NotifyOfPropertyChange for itself and for each computed property that reads it. Stored
 * values are strings, numbers, flags and ids with short JsonProperty keys and DatabaseField marks.
 * The typed views, such as IngredientAnalysisBase, ForecastList or ReferenceNutrient, are
 * JsonIgnore and rebuilt on each read, from a name through GetByName or from an id through
 * GetListObject, so the stored name or id is the only value to set or persist.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        #region Import / Export

        /// <summary>
        /// Stores the ingredient analysis base as a name rather than as the typed value. The key
        /// "Abni" is what serialized JSON is matched against, so the C# property can be renamed
        /// without breaking existing JSON, but changing the key cannot. The setter also raises
        /// IngredientAnalysisBase because that view is computed from this string. string.Equals
        /// compares ordinally and case-sensitively, so "x" to "X" counts as a change and notifies.
        /// </summary>
        [JsonProperty("Abni")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AnalysisBase")]
        [EnumNameField(nameof(BestmixImportExportAnalysisBaseType))]
        public string IngredientAnalysisBaseName { get { return _ingredientAnalysisBaseName; } set { if (string.Equals(_ingredientAnalysisBaseName, value)) return; _ingredientAnalysisBaseName = value; NotifyOfPropertyChange("IngredientAnalysisBase"); NotifyOfPropertyChange("IngredientAnalysisBaseName"); } }
        /// <summary>
        /// Resolved from IngredientAnalysisBaseName by GetByName on every read, so it never lags
        /// behind a set. Being JsonIgnore, only the name is serialized; what comes back for a null
        /// or unknown name is up to GetByName.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportAnalysisBaseType IngredientAnalysisBase { get { return BestmixImportExportAnalysisBaseType.GetByName(IngredientAnalysisBaseName); } }

        /// <summary>
        /// Same name-plus-view pattern as the ingredient base, under key "CABN", and it carries the
        /// same "Field_AnalysisBase" token as IngredientAnalysisBaseName; the setter refreshes
        /// ContractAnalysisBase alongside the name.
        /// </summary>
        [JsonProperty("CABN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AnalysisBase")]
        [EnumNameField(nameof(BestmixImportExportAnalysisBaseType))]
        public string ContractAnalysisBaseName { get { return _contractAnalysisBaseName; } set { if (string.Equals(_contractAnalysisBaseName, value)) return; _contractAnalysisBaseName = value; NotifyOfPropertyChange("ContractAnalysisBase"); NotifyOfPropertyChange("ContractAnalysisBaseName"); } }
        /// <summary>
        /// Typed view of ContractAnalysisBaseName, recomputed through GetByName each time it is
        /// read.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportAnalysisBaseType ContractAnalysisBase { get { return BestmixImportExportAnalysisBaseType.GetByName(ContractAnalysisBaseName); } }

        /// <summary>
        /// Nullable, so null, true and false are three distinct states. bool.Equals with two
        /// arguments binds to the static object.Equals, which compares the boxed values: null to
        /// null returns early, while null to false still notifies.
        /// </summary>
        [JsonProperty("EC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportComposition { get { return _exportComposition; } set { if (bool.Equals(_exportComposition, value)) return; _exportComposition = value; NotifyOfPropertyChange("ExportComposition"); } }

        /// <summary>
        /// Plain bool, unlike the nullable ExportComposition, so it has no separate "not set"
        /// state.
        /// </summary>
        [JsonProperty("ECC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ExportConsolidatedComposition { get { return _exportConsolidatedComposition; } set { if (bool.Equals(_exportConsolidatedComposition, value)) return; _exportConsolidatedComposition = value; NotifyOfPropertyChange("ExportConsolidatedComposition"); } }

        /// <summary>
        /// Independent of ExportConsolidatedComposition: setting either one neither changes nor
        /// notifies the other.
        /// </summary>
        [JsonProperty("UCC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool UseConsolidatedComposition { get { return _useConsolidatedComposition; } set { if (bool.Equals(_useConsolidatedComposition, value)) return; _useConsolidatedComposition = value; NotifyOfPropertyChange("UseConsolidatedComposition"); } }

        /// <summary>
        /// Free-form string with no EnumNameField and no typed view, so nothing here checks that it
        /// names a known type.
        /// </summary>
        [JsonProperty("OCT")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string OrderCompositionType { get { return _orderCompositionType; } set { if (string.Equals(_orderCompositionType, value)) return; _orderCompositionType = value; NotifyOfPropertyChange("OrderCompositionType"); } }

        /// <summary>
        /// Nullable export flag; null and false are told apart by the same boxed comparison as
        /// ExportComposition.
        /// </summary>
        [JsonProperty("EA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportAnalysis { get { return _exportAnalysis; } set { if (bool.Equals(_exportAnalysis, value)) return; _exportAnalysis = value; NotifyOfPropertyChange("ExportAnalysis"); } }

        /// <summary>
        /// Stored and notified only under its own name; no property here resolves it to a typed
        /// value.
        /// </summary>
        [JsonProperty("NSTN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string NutrientSelectionTypeName { get { return _nutrientSelectionTypeName; } set { if (string.Equals(_nutrientSelectionTypeName, value)) return; _nutrientSelectionTypeName = value; NotifyOfPropertyChange("NutrientSelectionTypeName"); } }

        /// <summary>
        /// ExportAllergen and ExportClaims follow the nullable export-flag pattern, each notifying
        /// only its own name.
        /// </summary>
        [JsonProperty("EAl")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportAllergen { get { return _exportAllergen; } set { if (bool.Equals(_exportAllergen, value)) return; _exportAllergen = value; NotifyOfPropertyChange("ExportAllergen"); } }

        [JsonProperty("ECL")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportClaims { get { return _exportClaims; } set { if (bool.Equals(_exportClaims, value)) return; _exportClaims = value; NotifyOfPropertyChange("ExportClaims"); } }

        /// <summary>
        /// Nullable count, so null differs from 0. int.Equals here compares boxed values: 2 to 2
        /// returns early and null to 0 notifies. No range is enforced, so a negative value is
        /// stored as given.
        /// </summary>
        [JsonProperty("NrDec")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? NumberOfDecimals { get { return _numberOfDecimals; } set { if (int.Equals(_numberOfDecimals, value)) return; _numberOfDecimals = value; NotifyOfPropertyChange("NumberOfDecimals"); } }

        /// <summary>
        /// Independent of NumberOfDecimals: setting one neither changes nor notifies the other, and
        /// it is equally unchecked for range.
        /// </summary>
        [JsonProperty("NrPDec")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? NumberOfPriceDecimals { get { return _numberOfPriceDecimals; } set { if (int.Equals(_numberOfPriceDecimals, value)) return; _numberOfPriceDecimals = value; NotifyOfPropertyChange("NumberOfPriceDecimals"); } }

        [JsonProperty("SIDP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool SplitIntoDosingPlaces { get { return _splitIntoDosingPlaces; } set { if (bool.Equals(_splitIntoDosingPlaces, value)) return; _splitIntoDosingPlaces = value; NotifyOfPropertyChange("SplitIntoDosingPlaces"); } }

        /// <summary>
        /// Only stored and notified here; no property ties RoundConsolidatedComposition to
        /// UseConsolidatedComposition or ExportConsolidatedComposition.
        /// </summary>
        [JsonProperty("RCC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool RoundConsolidatedComposition { get { return _roundConsolidatedComposition; } set { if (bool.Equals(_roundConsolidatedComposition, value)) return; _roundConsolidatedComposition = value; NotifyOfPropertyChange("RoundConsolidatedComposition"); } }

        /// <summary>
        /// Name-backed like the analysis bases but without an EnumNameField attribute; the setter
        /// still raises CustomExportProductMode so anything bound to the typed value refreshes.
        /// </summary>
        [JsonProperty("CEPMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string CustomExportProductModeName { get { return _customExportProductModeName; } set { if (string.Equals(_customExportProductModeName, value)) return; _customExportProductModeName = value; NotifyOfPropertyChange("CustomExportProductMode"); NotifyOfPropertyChange("CustomExportProductModeName"); } }
        /// <summary>
        /// Computed from CustomExportProductModeName through GetByName on each read.
        /// </summary>
        [JsonIgnore]
        public BestmixCustomExportProductMode CustomExportProductMode { get { return BestmixCustomExportProductMode.GetByName(CustomExportProductModeName); } }

        /// <summary>
        /// The key "ExportLOI" does not follow the property name, so JSON must use that key for
        /// this flag to load.
        /// </summary>
        [JsonProperty("ExportLOI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ExportListIngredients { get { return _exportListIngredients; } set { if (bool.Equals(_exportListIngredients, value)) return; _exportListIngredients = value; NotifyOfPropertyChange("ExportListIngredients"); } }

        /// <summary>
        /// Nullable, so the same three-state comparison as the other nullable export flags decides
        /// whether to notify.
        /// </summary>
        [JsonProperty("EPA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportPackaging { get { return _exportPackaging; } set { if (bool.Equals(_exportPackaging, value)) return; _exportPackaging = value; NotifyOfPropertyChange("ExportPackaging"); } }
        #endregion

        #region Consumption Print

        /// <summary>
        /// nameof(SortingOptionsConsumption) yields the property name "SortingOptionsConsumption",
        /// whereas the analysis bases pass a type name to EnumNameField. The setter notifies that
        /// computed property before its own name.
        /// </summary>
        [JsonProperty("SOCMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(SortingOptionsConsumption))]
        public string SortingOptionsConsumptionMethodName { get { return _sortingOptionsConsumptionMethodName; } set { if (string.Equals(_sortingOptionsConsumptionMethodName, value)) return; _sortingOptionsConsumptionMethodName = value; NotifyOfPropertyChange("SortingOptionsConsumption"); NotifyOfPropertyChange("SortingOptionsConsumptionMethodName"); } }

        /// <summary>
        /// The sort direction is kept apart from the sorting method; changing it does not notify
        /// SortingOptionsConsumption, since that view reads only the method name.
        /// </summary>
        [JsonProperty("AscC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSortingOptionsConsumptionAscending { get { return _isSortingOptionsConsumptionAscending; } set { if (bool.Equals(_isSortingOptionsConsumptionAscending, value)) return; _isSortingOptionsConsumptionAscending = value; NotifyOfPropertyChange("IsSortingOptionsConsumptionAscending"); } }
        /// <summary>
        /// Resolved from SortingOptionsConsumptionMethodName through GetByName on each read,
        /// independent of the direction flag.
        /// </summary>
        [JsonIgnore]
        public BestmixConsumptionListReportSortingMethod SortingOptionsConsumption { get { return BestmixConsumptionListReportSortingMethod.GetByName(SortingOptionsConsumptionMethodName); } }
        #endregion

        #region Recipes Print
        /// <summary>
        /// Mirror of the consumption sorting pair for recipe prints, with its own key "SORMN" and
        /// the same nameof-of-property argument to EnumNameField.
        /// </summary>
        [JsonProperty("SORMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(SortingOptionsRecipes))]
        public string SortingOptionsRecipesMethodName { get { return _sortingOptionsRecipesMethodName; } set { if (string.Equals(_sortingOptionsRecipesMethodName, value)) return; _sortingOptionsRecipesMethodName = value; NotifyOfPropertyChange("SortingOptionsRecipes"); NotifyOfPropertyChange("SortingOptionsRecipesMethodName"); } }

        /// <summary>
        /// Recipe sort direction, independent of the consumption direction flag.
        /// </summary>
        [JsonProperty("AscR")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSortingOptionsRecipesAscending { get { return _isSortingOptionsRecipesAscending; } set { if (bool.Equals(_isSortingOptionsRecipesAscending, value)) return; _isSortingOptionsRecipesAscending = value; NotifyOfPropertyChange("IsSortingOptionsRecipesAscending"); } }
        /// <summary>
        /// Typed view of SortingOptionsRecipesMethodName via GetByName.
        /// </summary>
        [JsonIgnore]
        public BestmixRecipesListReportSortingMethod SortingOptionsRecipes { get { return BestmixRecipesListReportSortingMethod.GetByName(SortingOptionsRecipesMethodName); } }

        /// <summary>
        /// Here nameof(RecipeCompositionDisplayType) also yields a property name; the setter
        /// refreshes that typed view and then the name.
        /// </summary>
        [JsonProperty("RCDisplayName")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(RecipeCompositionDisplayType))]
        public string RecipeCompositionDisplayTypeName { get { return _recipeCompositionDisplayTypeName; } set { if (string.Equals(_recipeCompositionDisplayTypeName, value)) return; _recipeCompositionDisplayTypeName = value; NotifyOfPropertyChange("RecipeCompositionDisplayType"); NotifyOfPropertyChange("RecipeCompositionDisplayTypeName"); } }
        /// <summary>
        /// Rebuilt from RecipeCompositionDisplayTypeName by GetByName on every read.
        /// </summary>
        [JsonIgnore]
        public BestmixRecipeCompositionDisplayType RecipeCompositionDisplayType { get { return BestmixRecipeCompositionDisplayType.GetByName(RecipeCompositionDisplayTypeName); } }
        #endregion

        #region Data
        /// <summary>
        /// Non-nullable id, unlike the alternative-site id. The setter also raises ForecastList
        /// because that view is looked up from this id.
        /// </summary>
        [JsonProperty("FLI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Forecast")]
        public int ForecastListId { get { return _forecastListId; } set { if (int.Equals(_forecastListId, value)) return; _forecastListId = value; NotifyOfPropertyChange("ForecastList"); NotifyOfPropertyChange("ForecastListId"); } }
        /// <summary>
        /// Calls GetListObject with ForecastListId and true on every read and stores nothing in
        /// this class, so a changed id is seen at once.
        /// </summary>
        [JsonIgnore]
        public ListForecastList ForecastList { get { return this.GetListObject<ListForecastList>(ForecastListId, true); } }

        /// <summary>
        /// A plain flag; changing it does not clear or notify DimensionId.
        /// </summary>
        [JsonProperty("SDWD")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ShowDataWithoutDimension { get { return _showDataWithoutDimension; } set { if (bool.Equals(_showDataWithoutDimension, value)) return; _showDataWithoutDimension = value; NotifyOfPropertyChange("ShowDataWithoutDimension"); } }

        /// <summary>
        /// Same id-plus-view pattern as ForecastListId, with Dimension raised before DimensionId on
        /// each change.
        /// </summary>
        [JsonProperty("DLI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Dimension")]
        public int DimensionId { get { return _dimensionId; } set { if (int.Equals(_dimensionId, value)) return; _dimensionId = value; NotifyOfPropertyChange("Dimension"); NotifyOfPropertyChange("DimensionId"); } }
        /// <summary>
        /// Looked up from DimensionId through GetListObject on each read.
        /// </summary>
        [JsonIgnore]
        public ListDimension Dimension { get { return this.GetListObject<ListDimension>(DimensionId, true); } }

        [JsonProperty("ISIM")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSelectIndividualMaterials { get { return _isSelectIndividualMaterials; } set { if (bool.Equals(_isSelectIndividualMaterials, value)) return; _isSelectIndividualMaterials = value; NotifyOfPropertyChange("IsSelectIndividualMaterials"); } }

        /// <summary>
        /// The property and its notification string both use IsConsolidatedComsumption as spelled.
        /// Notifications everywhere here are string literals, not nameof, so a rename must update
        /// the literal too or listeners stop receiving changes.
        /// </summary>
        [JsonProperty("ICC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsConsolidatedComsumption { get { return _isConsolidatedComsumption; } set { if (bool.Equals(_isConsolidatedComsumption, value)) return; _isConsolidatedComsumption = value; NotifyOfPropertyChange("IsConsolidatedComsumption"); } }

        [JsonProperty("IRM")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IncludeRejectedMaterials { get { return _includeRejectedMaterials; } set { if (bool.Equals(_includeRejectedMaterials, value)) return; _includeRejectedMaterials = value; NotifyOfPropertyChange("IncludeRejectedMaterials"); } }

        [JsonProperty("CCAP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool CalculateConsumptionActiveProduct { get { return _calculateConsumptionActiveProduct; } set { if (bool.Equals(_calculateConsumptionActiveProduct, value)) return; _calculateConsumptionActiveProduct = value; NotifyOfPropertyChange("CalculateConsumptionActiveProduct"); } }

        [JsonProperty("SEV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ShowEmptyValues")]
        public bool DoShowEmptyValues { get { return _doShowEmptyValues; } set { if (bool.Equals(_doShowEmptyValues, value)) return; _doShowEmptyValues = value; NotifyOfPropertyChange("DoShowEmptyValues"); } }

        [JsonProperty("PSA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_PrintSiteAnalysis")]
        public bool DoPrintSiteAnalysis { get { return _doPrintSiteAnalysis; } set { if (bool.Equals(_doPrintSiteAnalysis, value)) return; _doPrintSiteAnalysis = value; NotifyOfPropertyChange("DoPrintSiteAnalysis"); } }

        /// <summary>
        /// Independent of CalculateAnalysisValuesForAlternativeSiteId: setting this flag neither
        /// changes nor notifies the site id.
        /// </summary>
        [JsonProperty("RAV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_RecalculateAnalysisValues")]
        public bool DoRecalculateAnalysisValues { get { return _doRecalculateAnalysisValues; } set { if (bool.Equals(_doRecalculateAnalysisValues, value)) return; _doRecalculateAnalysisValues = value; NotifyOfPropertyChange("DoRecalculateAnalysisValues"); } }

        /// <summary>
        /// Nullable, unlike ForecastListId and DimensionId, so the site id can be null. The setter
        /// raises CalculateAnalysisValuesForAlternativeSiteList before its own name.
        /// </summary>
        [JsonProperty("CAVAS")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [ProtectedField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Site")]
        public int? CalculateAnalysisValuesForAlternativeSiteId { get { return _calculateAnalysisValuesForAlternativeSiteId; } set { if (int.Equals(_calculateAnalysisValuesForAlternativeSiteId, value)) return; _calculateAnalysisValuesForAlternativeSiteId = value; NotifyOfPropertyChange("CalculateAnalysisValuesForAlternativeSiteList"); NotifyOfPropertyChange("CalculateAnalysisValuesForAlternativeSiteId"); } }
        /// <summary>
        /// Passes the nullable id straight to GetListObject; what comes back for null is up to that
        /// method.
        /// </summary>
        [JsonIgnore]
        public ListSite CalculateAnalysisValuesForAlternativeSiteList { get { return this.GetListObject<ListSite>(CalculateAnalysisValuesForAlternativeSiteId, true); } }

        [JsonProperty("APP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool CalculateActiveProductPrice { get { return _calculateActiveProductPrice; } set { if (bool.Equals(_calculateActiveProductPrice, value)) return; _calculateActiveProductPrice = value; NotifyOfPropertyChange("CalculateActiveProductPrice"); } }

        /// <summary>
        /// Has no JsonProperty or DatabaseField attribute, unlike BatchWeight, though both carry
        /// the "Field_BatchWeight" token. Setting one never updates or notifies the other.
        /// </summary>
        [Norrorel.Framework.Attributes.FieldToken("Field_BatchWeight")]
        public double? VisualBatchWeight { get { return _visualBatchWeight; } set { if (double.Equals(_visualBatchWeight, value)) return; _visualBatchWeight = value; NotifyOfPropertyChange("VisualBatchWeight"); } }

        /// <summary>
        /// double.Equals here compares boxed values, and Double.Equals treats NaN as equal to NaN,
        /// so assigning NaN twice notifies only once. null to 0.0 still notifies.
        /// </summary>
        [JsonProperty("BW")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_BatchWeight")]
        public double? BatchWeight { get { return _batchWeight; } set { if (double.Equals(_batchWeight, value)) return; _batchWeight = value; NotifyOfPropertyChange("BatchWeight"); } }

        /// <summary>
        /// Notifies three names because ReferenceNutrient and ReferenceNutrientValueReadOnly are
        /// both derived from this id. Changing the id leaves ReferenceNutrientValue as it was.
        /// </summary>
        [JsonProperty("RefN")]
        [ProtectedField]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? ReferenceNutrientId { get { return _referenceNutrientId; } set { if (int.Equals(_referenceNutrientId, value)) return; _referenceNutrientId = value; NotifyOfPropertyChange("ReferenceNutrient"); NotifyOfPropertyChange("ReferenceNutrientValueReadOnly"); NotifyOfPropertyChange("ReferenceNutrientId"); } }
        /// <summary>
        /// Looked up from ReferenceNutrientId through GetListObject on each read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient { get { return this.GetListObject<ListNutrient>(ReferenceNutrientId, true); } }

        /// <summary>
        /// True exactly when no reference nutrient id is set: with ReferenceNutrientId = 7 it is
        /// false, with null it is true. It has no backing field, so the id setter's notification is
        /// its only change signal.
        /// </summary>
        [JsonIgnore]
        public bool ReferenceNutrientValueReadOnly
        {
            get
            {
                return this.ReferenceNutrientId.HasValue == false;
            }
        }

        /// <summary>
        /// Carries the same "Field_ProductionCost" token as ProductionCost. It is not cleared when
        /// ReferenceNutrientValueReadOnly becomes true, so a value set earlier stays stored.
        /// </summary>
        [JsonProperty("RefNV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_ProductionCost")]
        public double? ReferenceNutrientValue { get { return _referenceNutrientValue; } set { if (double.Equals(_referenceNutrientValue, value)) return; _referenceNutrientValue = value; NotifyOfPropertyChange("ReferenceNutrientValue"); } }

        /// <summary>
        /// ProductionCost, Margin and AddedCost are each stored and notified alone; no property
        /// here combines them or checks their range.
        /// </summary>
        [JsonProperty("PC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_ProductionCost")]
        public double? ProductionCost { get { return _productionCost; } set { if (double.Equals(_productionCost, value)) return; _productionCost = value; NotifyOfPropertyChange("ProductionCost"); } }

        [JsonProperty("Mg")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Margin")]
        public double? Margin { get { return _margin; } set { if (double.Equals(_margin, value)) return; _margin = value; NotifyOfPropertyChange("Margin"); } }

        [JsonProperty("AC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AddedCost")]
        public double? AddedCost { get { return _addedCost; } set { if (double.Equals(_addedCost, value)) return; _addedCost = value; NotifyOfPropertyChange("AddedCost"); } }

        /// <summary>
        /// CompositionState and CompositionStateInc are plain strings with separate keys and
        /// tokens; setting one does not notify the other.
        /// </summary>
        [JsonProperty("CoS")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_CompositionState")]
        public string CompositionState { get { return _compositionState; } set { if (string.Equals(_compositionState, value)) return; _compositionState = value; NotifyOfPropertyChange("CompositionState"); } }

        [JsonProperty("CoSInc")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_CompositionStateInc")]
        public string CompositionStateInc { get { return _compositionStateInc; } set { if (string.Equals(_compositionStateInc, value)) return; _compositionStateInc = value; NotifyOfPropertyChange("CompositionStateInc"); } }

        /// <summary>
        /// DoChangeAnalysisBase and DoChangePriceBase are independent flags; neither alters
        /// IngredientAnalysisBaseName or ContractAnalysisBaseName here.
        /// </summary>
        [JsonProperty("dcAB")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ChangeAnalysisBase")]
        public bool DoChangeAnalysisBase { get { return _doChangeAnalysisBase; } set { if (bool.Equals(_doChangeAnalysisBase, value)) return; _doChangeAnalysisBase = value; NotifyOfPropertyChange("DoChangeAnalysisBase"); } }

        [JsonProperty("dcPB")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ChangePriceBase")]
        public bool DoChangePriceBase { get { return _doChangePriceBase; } set { if (bool.Equals(_doChangePriceBase, value)) return; _doChangePriceBase = value; NotifyOfPropertyChange("DoChangePriceBase"); } }
        #endregion
    }
}
