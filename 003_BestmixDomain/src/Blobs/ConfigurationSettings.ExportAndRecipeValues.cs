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
        /// Stored by name rather than as the enum object so the JSON stays a plain string. The
        /// setter raises the change for both this name and the derived IngredientAnalysisBase,
        /// because the typed value is looked up fresh from this name on every read.
        /// </summary>
        [JsonProperty("Abni")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AnalysisBase")]
        [EnumNameField(nameof(BestmixImportExportAnalysisBaseType))]
        public string IngredientAnalysisBaseName { get { return rsx; } set { if (string.Equals(rsx, value)) return; rsx = value; NotifyOfPropertyChange("IngredientAnalysisBase"); NotifyOfPropertyChange("IngredientAnalysisBaseName"); } }
        /// <summary>
        /// Resolved from the stored name on each access; what an unknown or null name yields
        /// depends on GetByName.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportAnalysisBaseType IngredientAnalysisBase { get { return BestmixImportExportAnalysisBaseType.GetByName(IngredientAnalysisBaseName); } }

        /// <summary>
        /// Same pattern as the ingredient analysis base: both notifications go out so bindings on
        /// the typed ContractAnalysisBase also refresh.
        /// </summary>
        [JsonProperty("CABN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AnalysisBase")]
        [EnumNameField(nameof(BestmixImportExportAnalysisBaseType))]
        public string ContractAnalysisBaseName { get { return rsy; } set { if (string.Equals(rsy, value)) return; rsy = value; NotifyOfPropertyChange("ContractAnalysisBase"); NotifyOfPropertyChange("ContractAnalysisBaseName"); } }
        [JsonIgnore]
        public BestmixImportExportAnalysisBaseType ContractAnalysisBase { get { return BestmixImportExportAnalysisBaseType.GetByName(ContractAnalysisBaseName); } }

        /// <summary>
        /// Nullable so "not chosen" can be told apart from an explicit false; the other Export*
        /// flags of type bool? follow the same three-state rule.
        /// </summary>
        [JsonProperty("EC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportComposition { get { return rsz; } set { if (bool.Equals(rsz, value)) return; rsz = value; NotifyOfPropertyChange("ExportComposition"); } }

        /// <summary>
        /// JsonIgnore wins over the JsonProperty name here, so this flag is left out of the JSON
        /// form; only the DatabaseField attribute can carry it, and a JSON round trip drops it back
        /// to false.
        /// </summary>
        [JsonIgnore]
        [JsonProperty("ECC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ExportConsolidatedComposition { get { return rta; } set { if (bool.Equals(rta, value)) return; rta = value; NotifyOfPropertyChange("ExportConsolidatedComposition"); } }

        [JsonProperty("UCC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool UseConsolidatedComposition { get { return rtb; } set { if (bool.Equals(rtb, value)) return; rtb = value; NotifyOfPropertyChange("UseConsolidatedComposition"); } }

        [JsonProperty("OCT")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string OrderCompositionType { get { return rtc; } set { if (string.Equals(rtc, value)) return; rtc = value; NotifyOfPropertyChange("OrderCompositionType"); } }

        [JsonProperty("EA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportAnalysis { get { return rtd; } set { if (bool.Equals(rtd, value)) return; rtd = value; NotifyOfPropertyChange("ExportAnalysis"); } }

        [JsonProperty("NSTN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string NutrientSelectionTypeName { get { return rte; } set { if (string.Equals(rte, value)) return; rte = value; NotifyOfPropertyChange("NutrientSelectionTypeName"); } }

        [JsonProperty("EAl")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportAllergen { get { return rtf; } set { if (bool.Equals(rtf, value)) return; rtf = value; NotifyOfPropertyChange("ExportAllergen"); } }

        [JsonProperty("ECL")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportClaims { get { return rtg; } set { if (bool.Equals(rtg, value)) return; rtg = value; NotifyOfPropertyChange("ExportClaims"); } }

        /// <summary>
        /// Null means no decimal count was set. int.Equals on nullable values compares the boxed
        /// values, so null to null counts as unchanged and raises nothing.
        /// </summary>
        [JsonProperty("NrDec")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? NumberOfDecimals { get { return rth; } set { if (int.Equals(rth, value)) return; rth = value; NotifyOfPropertyChange("NumberOfDecimals"); } }

        [JsonProperty("NrPDec")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? NumberOfPriceDecimals { get { return rti; } set { if (int.Equals(rti, value)) return; rti = value; NotifyOfPropertyChange("NumberOfPriceDecimals"); } }

        [JsonProperty("SIDP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool SplitIntoDosingPlaces { get { return rtj; } set { if (bool.Equals(rtj, value)) return; rtj = value; NotifyOfPropertyChange("SplitIntoDosingPlaces"); } }

        [JsonProperty("RCC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool RoundConsolidatedComposition { get { return rtk; } set { if (bool.Equals(rtk, value)) return; rtk = value; NotifyOfPropertyChange("RoundConsolidatedComposition"); } }

        /// <summary>
        /// Raises both names because CustomExportProductMode is derived from this string on every
        /// read.
        /// </summary>
        [JsonProperty("CEPMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public string CustomExportProductModeName { get { return rtl; } set { if (string.Equals(rtl, value)) return; rtl = value; NotifyOfPropertyChange("CustomExportProductMode"); NotifyOfPropertyChange("CustomExportProductModeName"); } }
        [JsonIgnore]
        public BestmixCustomExportProductMode CustomExportProductMode { get { return BestmixCustomExportProductMode.GetByName(CustomExportProductModeName); } }

        [JsonProperty("ExportLOI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ExportListIngredients { get { return rtm; } set { if (bool.Equals(rtm, value)) return; rtm = value; NotifyOfPropertyChange("ExportListIngredients"); } }

        [JsonProperty("EPA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool? ExportPackaging { get { return rtn; } set { if (bool.Equals(rtn, value)) return; rtn = value; NotifyOfPropertyChange("ExportPackaging"); } }
        #endregion

        #region Consumption Print

        /// <summary>
        /// Raises SortingOptionsConsumption as well, since that property is looked up from this
        /// name each time it is read.
        /// </summary>
        [JsonProperty("SOCMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(SortingOptionsConsumption))]
        public string SortingOptionsConsumptionMethodName { get { return rto; } set { if (string.Equals(rto, value)) return; rto = value; NotifyOfPropertyChange("SortingOptionsConsumption"); NotifyOfPropertyChange("SortingOptionsConsumptionMethodName"); } }

        [JsonProperty("AscC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSortingOptionsConsumptionAscending { get { return rtp; } set { if (bool.Equals(rtp, value)) return; rtp = value; NotifyOfPropertyChange("IsSortingOptionsConsumptionAscending"); } }
        [JsonIgnore]
        public BestmixConsumptionListReportSortingMethod SortingOptionsConsumption { get { return BestmixConsumptionListReportSortingMethod.GetByName(SortingOptionsConsumptionMethodName); } }
        #endregion

        #region Recipes Print
        /// <summary>
        /// Raises SortingOptionsRecipes as well, since that property is resolved from this name
        /// each time it is read.
        /// </summary>
        [JsonProperty("SORMN")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(SortingOptionsRecipes))]
        public string SortingOptionsRecipesMethodName { get { return rtq; } set { if (string.Equals(rtq, value)) return; rtq = value; NotifyOfPropertyChange("SortingOptionsRecipes"); NotifyOfPropertyChange("SortingOptionsRecipesMethodName"); } }

        [JsonProperty("AscR")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSortingOptionsRecipesAscending { get { return rtr; } set { if (bool.Equals(rtr, value)) return; rtr = value; NotifyOfPropertyChange("IsSortingOptionsRecipesAscending"); } }
        [JsonIgnore]
        public BestmixRecipesListReportSortingMethod SortingOptionsRecipes { get { return BestmixRecipesListReportSortingMethod.GetByName(SortingOptionsRecipesMethodName); } }

        /// <summary>
        /// Raises RecipeCompositionDisplayType as well, since that value is derived from this name
        /// on every read.
        /// </summary>
        [JsonProperty("RCDisplayName")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [EnumNameField(nameof(RecipeCompositionDisplayType))]
        public string RecipeCompositionDisplayTypeName { get { return rts; } set { if (string.Equals(rts, value)) return; rts = value; NotifyOfPropertyChange("RecipeCompositionDisplayType"); NotifyOfPropertyChange("RecipeCompositionDisplayTypeName"); } }
        [JsonIgnore]
        public BestmixRecipeCompositionDisplayType RecipeCompositionDisplayType { get { return BestmixRecipeCompositionDisplayType.GetByName(RecipeCompositionDisplayTypeName); } }
        #endregion

        #region Data
        /// <summary>
        /// A plain int, so 0 is stored when no forecast list is picked, and ForecastList then
        /// resolves whatever GetListObject returns for id 0. Both names are raised so the resolved
        /// list refreshes.
        /// </summary>
        [JsonProperty("FLI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Forecast")]
        public int ForecastListId { get { return rtt; } set { if (int.Equals(rtt, value)) return; rtt = value; NotifyOfPropertyChange("ForecastList"); NotifyOfPropertyChange("ForecastListId"); } }
        /// <summary>
        /// Looked up by id on every read, not cached; the true argument is passed through to
        /// GetListObject unchanged.
        /// </summary>
        [JsonIgnore]
        public ListForecastList ForecastList { get { return this.GetListObject<ListForecastList>(ForecastListId, true); } }

        [JsonProperty("SDWD")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool ShowDataWithoutDimension { get { return rtu; } set { if (bool.Equals(rtu, value)) return; rtu = value; NotifyOfPropertyChange("ShowDataWithoutDimension"); } }

        /// <summary>
        /// Like ForecastListId, 0 stands for no dimension because the id is not nullable.
        /// </summary>
        [JsonProperty("DLI")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Dimension")]
        public int DimensionId { get { return rtv; } set { if (int.Equals(rtv, value)) return; rtv = value; NotifyOfPropertyChange("Dimension"); NotifyOfPropertyChange("DimensionId"); } }
        [JsonIgnore]
        public ListDimension Dimension { get { return this.GetListObject<ListDimension>(DimensionId, true); } }

        [JsonProperty("ISIM")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsSelectIndividualMaterials { get { return rtw; } set { if (bool.Equals(rtw, value)) return; rtw = value; NotifyOfPropertyChange("IsSelectIndividualMaterials"); } }

        /// <summary>
        /// The property and JSON names are kept exactly as spelled; renaming either would break
        /// bindings or stored settings that use them.
        /// </summary>
        [JsonProperty("ICC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IsConsolidatedComsumption { get { return rtx; } set { if (bool.Equals(rtx, value)) return; rtx = value; NotifyOfPropertyChange("IsConsolidatedComsumption"); } }

        [JsonProperty("IRM")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool IncludeRejectedMaterials { get { return rty; } set { if (bool.Equals(rty, value)) return; rty = value; NotifyOfPropertyChange("IncludeRejectedMaterials"); } }

        [JsonProperty("CCAP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool CalculateConsumptionActiveProduct { get { return rtz; } set { if (bool.Equals(rtz, value)) return; rtz = value; NotifyOfPropertyChange("CalculateConsumptionActiveProduct"); } }

        [JsonProperty("SEV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ShowEmptyValues")]
        public bool DoShowEmptyValues { get { return rua; } set { if (bool.Equals(rua, value)) return; rua = value; NotifyOfPropertyChange("DoShowEmptyValues"); } }

        [JsonProperty("PSA")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_PrintSiteAnalysis")]
        public bool DoPrintSiteAnalysis { get { return rub; } set { if (bool.Equals(rub, value)) return; rub = value; NotifyOfPropertyChange("DoPrintSiteAnalysis"); } }

        [JsonProperty("RAV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_RecalculateAnalysisValues")]
        public bool DoRecalculateAnalysisValues { get { return ruc; } set { if (bool.Equals(ruc, value)) return; ruc = value; NotifyOfPropertyChange("DoRecalculateAnalysisValues"); } }

        /// <summary>
        /// Nullable, unlike the forecast and dimension ids, so no alternative site is stored as
        /// null. Changing it raises the resolved site list as well.
        /// </summary>
        [JsonProperty("CAVAS")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [ProtectedField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Site")]
        public int? CalculateAnalysisValuesForAlternativeSiteId { get { return rud; } set { if (int.Equals(rud, value)) return; rud = value; NotifyOfPropertyChange("CalculateAnalysisValuesForAlternativeSiteList"); NotifyOfPropertyChange("CalculateAnalysisValuesForAlternativeSiteId"); } }
        [JsonIgnore]
        public ListSite CalculateAnalysisValuesForAlternativeSiteList { get { return this.GetListObject<ListSite>(CalculateAnalysisValuesForAlternativeSiteId, true); } }

        [JsonProperty("APP")]
        [Norrorel.Framework.Attributes.DatabaseField]
        public bool CalculateActiveProductPrice { get { return rue; } set { if (bool.Equals(rue, value)) return; rue = value; NotifyOfPropertyChange("CalculateActiveProductPrice"); } }

        /// <summary>
        /// This has no JsonProperty or DatabaseField attribute, so it lives only in memory;
        /// BatchWeight is the stored value. Nothing in this class copies one into the other.
        /// </summary>
        [Norrorel.Framework.Attributes.FieldToken("Field_BatchWeight")]
        public double? VisualBatchWeight { get { return ruf; } set { if (double.Equals(ruf, value)) return; ruf = value; NotifyOfPropertyChange("VisualBatchWeight"); } }

        /// <summary>
        /// Persisted batch weight. double.Equals on nullable values compares actual values, so
        /// setting the same number again raises no change; note that NaN equals NaN here.
        /// </summary>
        [JsonProperty("BW")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_BatchWeight")]
        public double? BatchWeight { get { return rug; } set { if (double.Equals(rug, value)) return; rug = value; NotifyOfPropertyChange("BatchWeight"); } }

        /// <summary>
        /// Changing the id also raises ReferenceNutrientValueReadOnly, because that flag is
        /// computed from whether the id has a value, and bound views need to re-evaluate it.
        /// </summary>
        [JsonProperty("RefN")]
        [ProtectedField]
        [Norrorel.Framework.Attributes.DatabaseField]
        public int? ReferenceNutrientId { get { return ruh; } set { if (int.Equals(ruh, value)) return; ruh = value; NotifyOfPropertyChange("ReferenceNutrient"); NotifyOfPropertyChange("ReferenceNutrientValueReadOnly"); NotifyOfPropertyChange("ReferenceNutrientId"); } }
        [JsonIgnore]
        public ListNutrient ReferenceNutrient { get { return this.GetListObject<ListNutrient>(ReferenceNutrientId, true); } }

        /// <summary>
        /// True while no reference nutrient is chosen (id is null), so ReferenceNutrientValue
        /// should not be edited without a nutrient to refer to.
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
        /// The value is kept when the nutrient id is cleared; it only becomes read-only, it is not
        /// reset.
        /// </summary>
        [JsonProperty("RefNV")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_ProductionCost")]
        public double? ReferenceNutrientValue { get { return rui; } set { if (double.Equals(rui, value)) return; rui = value; NotifyOfPropertyChange("ReferenceNutrientValue"); } }

        /// <summary>
        /// ProductionCost and ReferenceNutrientValue share the Field_ProductionCost token, so both
        /// show the same label.
        /// </summary>
        [JsonProperty("PC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_ProductionCost")]
        public double? ProductionCost { get { return ruj; } set { if (double.Equals(ruj, value)) return; ruj = value; NotifyOfPropertyChange("ProductionCost"); } }

        [JsonProperty("Mg")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_Margin")]
        public double? Margin { get { return ruk; } set { if (double.Equals(ruk, value)) return; ruk = value; NotifyOfPropertyChange("Margin"); } }

        [JsonProperty("AC")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_AddedCost")]
        public double? AddedCost { get { return rul; } set { if (double.Equals(rul, value)) return; rul = value; NotifyOfPropertyChange("AddedCost"); } }

        [JsonProperty("CoS")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_CompositionState")]
        public string CompositionState { get { return rum; } set { if (string.Equals(rum, value)) return; rum = value; NotifyOfPropertyChange("CompositionState"); } }

        [JsonProperty("CoSInc")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("Field_CompositionStateInc")]
        public string CompositionStateInc { get { return run; } set { if (string.Equals(run, value)) return; run = value; NotifyOfPropertyChange("CompositionStateInc"); } }

        [JsonProperty("dcAB")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ChangeAnalysisBase")]
        public bool DoChangeAnalysisBase { get { return ruo; } set { if (bool.Equals(ruo, value)) return; ruo = value; NotifyOfPropertyChange("DoChangeAnalysisBase"); } }

        [JsonProperty("dcPB")]
        [Norrorel.Framework.Attributes.DatabaseField]
        [Norrorel.Framework.Attributes.FieldToken("UiLabel_ChangePriceBase")]
        public bool DoChangePriceBase { get { return rup; } set { if (bool.Equals(rup, value)) return; rup = value; NotifyOfPropertyChange("DoChangePriceBase"); } }
        #endregion
    }
}
