/*
 * Holds the production-request, ingredient price-list, report, purchase-order approval,
 * optimisation visualisation and copy settings of the configuration blob as change-notifying
 * properties. Each setter compares the new value with its backing field, returns early when they
 * are equal, and otherwise stores it and calls NotifyOfPropertyChange, so listeners hear only of
 * real changes. Id and name setters also notify the name of a read-only companion that resolves
 * them on each read through GetListObject or GetByName. The companions carry JsonIgnore, so only
 * ids, names and plain values are serialised, under the short JsonProperty keys, and DatabaseField
 * marks which of them are persisted.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using ProtectedFieldAttribute = Norrorel.Framework.Attributes.DomainPropertyAttributes.ProtectedFieldAttribute;
using EnumNameFieldAttribute = Norrorel.Framework.Attributes.DomainPropertyAttributes.EnumNameFieldAttribute;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        #region ProductionRequest
        /// <summary>
        /// Kan productiedatum gewijzigd worden
        /// </summary>
        [JsonProperty("dcPD")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeProductionDate")]
        public bool DoChangeProductionDate
        {
            get { return _doChangeProductionDate; }
            set
            {
                // This equality guard is the rule every setter in this file follows. Without it,
                // each assignment from binding or deserialisation would raise a notification even
                // when nothing changed.
                if (_doChangeProductionDate == value) return;
                _doChangeProductionDate = value;
                // The notified name is a string literal. If the property is renamed and this
                // literal is not updated, listeners wait on a name that is never raised.
                NotifyOfPropertyChange("DoChangeProductionDate");
            }
        }

        /// <summary>
        /// Kan recept gewijzigd worden
        /// </summary>
        [JsonProperty("dcE")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeEquation")]
        public bool DoChangeEquation
        {
            get { return _doChangeEquation; }
            set
            {
                if (_doChangeEquation == value) return;
                _doChangeEquation = value;
                NotifyOfPropertyChange("DoChangeEquation");
            }
        }

        /// <summary>
        /// Datum waarop gewisseld kan worden
        /// </summary>
        [JsonProperty("cPD")]
        [FieldToken("Field_ProductionDate")]
        [DatabaseField]
        public DateTime? ChangeProductionDate
        {
            // This value is persisted through DatabaseField and serialised under cPD. Its local
            // counterpart below shares the same field token but is a separate value.
            get { return _changeProductionDate; }
            set
            {
                // Nullable<DateTime>.Equals treats two nulls as equal and compares set values by
                // ticks alone, ignoring DateTimeKind. A UTC value and a local value with the same
                // ticks therefore count as unchanged and raise nothing.
                if (_changeProductionDate.Equals(value)) return;
                _changeProductionDate = value;
                NotifyOfPropertyChange("ChangeProductionDate");
            }
        }

        /// <summary>
        /// Lokale datum waarop gewisseld kan worden
        /// </summary>
        [JsonProperty("cPDL")]
        [FieldToken("Field_ProductionDate")]
        public DateTime? ChangeProductionDateLocal
        {
            // Unlike ChangeProductionDate, this value has no DatabaseField attribute, so it is
            // carried only through JSON under key cPDL. Nothing in this class derives one of the
            // two dates from the other.
            get { return _changeProductionDateLocal; }
            set
            {
                if (_changeProductionDateLocal.Equals(value)) return;
                _changeProductionDateLocal = value;
                NotifyOfPropertyChange("ChangeProductionDateLocal");
            }
        }

        /// <summary>
        /// Toestemming om productielijn te wijzigen
        /// </summary>
        [JsonProperty("dcPL")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeProductionLine")]
        public bool DoChangeProductionLine
        {
            // This is a plain flag. Enabling it does not set ChangeProductionLineId, and disabling
            // it does not clear that id.
            get { return _doChangeProductionLine; }
            set
            {
                if (_doChangeProductionLine == value) return;
                _doChangeProductionLine = value;
                NotifyOfPropertyChange("DoChangeProductionLine");
            }
        }

        /// <summary>
        /// Gebruikte productielijn bij het weizigen van productielijn
        /// </summary>
        [JsonProperty("cPL")]
        [ProtectedField]
        [FieldToken("Field_ProductionLine")]
        [DatabaseField]
        public int? ChangeProductionLineId
        {
            get { return _changeProductionLineId; }
            set
            {
                // The lifted == on int? treats null and null as equal but null and 0 as different.
                // Clearing the id to null, or choosing id 0, therefore each count as a change.
                if (_changeProductionLineId == value) return;
                _changeProductionLineId = value;
                // The companion ChangeProductionLine has no setter of its own, so it is notified
                // here. Otherwise bindings to the resolved list object would never learn that it
                // changed.
                NotifyOfPropertyChange("ChangeProductionLine");
                NotifyOfPropertyChange("ChangeProductionLineId");
            }
        }

        /// <summary>
        /// JsonIgnore keeps the resolved list object out of the serialised form. It is looked up
        /// again through GetListObject on every read and is not cached in this class, so repeated
        /// reads repeat the lookup.
        /// </summary>
        [JsonIgnore]
        public ListProductionLine ChangeProductionLine { get { return GetListObject<ListProductionLine>(ChangeProductionLineId, true); } }
        #endregion ProductionRequest

        #region Ingredients
        /// <summary>
        /// Kan de prijslijst worden gewisseld bij de produktie
        /// </summary>
        [JsonProperty("dcIPL")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeIngredientPriceList")]
        public bool DoChangeIngredientPriceList
        {
            get { return _doChangeIngredientPriceList; }
            set
            {
                if (_doChangeIngredientPriceList == value) return;
                _doChangeIngredientPriceList = value;
                NotifyOfPropertyChange("DoChangeIngredientPriceList");
            }
        }

        /// <summary>
        /// Gebruikte prijslijst bij het weizigen
        /// </summary>
        [JsonProperty("cIPL")]
        [ProtectedField]
        [FieldToken("Field_IngredientPricelist")]
        [DatabaseField]
        public int? ChangeIngredientPriceListId
        {
            get { return _changeIngredientPriceListId; }
            set
            {
                if (_changeIngredientPriceListId == value) return;
                _changeIngredientPriceListId = value;
                NotifyOfPropertyChange("ChangeIngredientPriceList");
                NotifyOfPropertyChange("ChangeIngredientPriceListId");
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist ChangeIngredientPriceList { get { return GetListObject<ListIngredientPricelist>(ChangeIngredientPriceListId, true); } }

        /// <summary>
        /// Gebruikte concentraat prijslijst bij het weizigen
        /// </summary>
        [JsonProperty("cIPLC")]
        [ProtectedField]
        [FieldToken("Field_ConcentrateIngredientPricelist")]
        [DatabaseField]
        public int? ChangeIngredientPriceListConcentrateId
        {
            get { return _changeIngredientPriceListConcentrateId; }
            set
            {
                if (_changeIngredientPriceListConcentrateId == value) return;
                _changeIngredientPriceListConcentrateId = value;
                NotifyOfPropertyChange("ChangeIngredientPriceListConcentrate");
                NotifyOfPropertyChange("ChangeIngredientPriceListConcentrateId");
            }
        }

        /// <summary>
        /// This id is separate from ChangeIngredientPriceListId but resolves to the same
        /// ListIngredientPricelist type. The normal and concentrate price lists are therefore
        /// chosen independently from one kind of list.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist ChangeIngredientPriceListConcentrate { get { return GetListObject<ListIngredientPricelist>(ChangeIngredientPriceListConcentrateId, true); } }

        /// <summary>
        /// Basis informatie die bij prijs-aanpassingsregels weergegeven wordt
        /// </summary>
        [JsonProperty("IDPBb")]
        [DatabaseField]
        [FieldToken("Field_PriceBase")]
        [EnumNameField("BestmixPriceBase")]
        public string IngredientDetailPriceBaseName
        {
            get { return _ingredientDetailPriceBaseName; }
            set
            {
                // Ordinal comparison is case-sensitive and treats null and an empty string as
                // different. Changing "A" to "a", or null to "", counts as a change and raises
                // both notifications.
                if (String.Equals(_ingredientDetailPriceBaseName, value, StringComparison.Ordinal)) return;
                _ingredientDetailPriceBaseName = value;
                // IngredientDetailPriceBase is notified first because it is computed from this
                // name on every read.
                NotifyOfPropertyChange("IngredientDetailPriceBase");
                NotifyOfPropertyChange("IngredientDetailPriceBaseName");
            }
        }

        /// <summary>
        /// Looks up the BestmixPriceBase by the stored name each time it is read. Only the name
        /// string is serialised and persisted, and its EnumNameField argument names this enum type.
        /// </summary>
        [JsonIgnore]
        public BestmixPriceBase IngredientDetailPriceBase { get { return BestmixPriceBase.GetByName(IngredientDetailPriceBaseName); } }

        /// <summary>
        /// Basis informatie die bij analyse-aanpassingsregels weergegeven wordt
        /// </summary>
        [JsonProperty("IDABb")]
        [DatabaseField]
        [FieldToken("Field_AnalysisBase")]
        [EnumNameField("BestmixAnalysisBase")]
        public string IngredientDetailAnalysisBaseName
        {
            get { return _ingredientDetailAnalysisBaseName; }
            set
            {
                if (String.Equals(_ingredientDetailAnalysisBaseName, value, StringComparison.Ordinal)) return;
                _ingredientDetailAnalysisBaseName = value;
                NotifyOfPropertyChange("IngredientDetailAnalysisBase");
                NotifyOfPropertyChange("IngredientDetailAnalysisBaseName");
            }
        }

        /// <summary>
        /// This mirrors IngredientDetailPriceBase for analysis bases. The two names are stored and
        /// resolved independently of each other.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase IngredientDetailAnalysisBase { get { return BestmixAnalysisBase.GetByName(IngredientDetailAnalysisBaseName); } }        
        #endregion Ingredients
        
        #region Reports
        /// <summary>
        /// Bevat de paden naar de rapport-definities waarvan een rapport aangemaakt wordt
        /// </summary>
        [DatabaseField]
        [JsonProperty("RDP")]
        public ConfigurationReportDefinitionFilePathCollection ReportDefinitionFilePathCollection
        {
            get { return _reportDefinitionFilePathCollection; }
            set
            {
                // Only assigning a collection object that Equals does not match gets past this
                // guard. Items added to or removed from the current collection never reach this
                // setter, so such edits raise no notification from here.
                if (Equals(_reportDefinitionFilePathCollection, value)) return;
                _reportDefinitionFilePathCollection = value;
                // AutoProcessReport is raised alongside the collection, so anything bound under
                // that name re-reads whenever the collection is replaced.
                NotifyOfPropertyChange("AutoProcessReport");
                NotifyOfPropertyChange("ReportDefinitionFilePathCollection");
            }
        }

        /// <summary>
        /// Moeten de locatieprijzen afgedrukt worden
        /// </summary>
        [JsonProperty("PSP")]
        [DatabaseField]
        [FieldToken("UiLabel_PrintSitePrices")]
        public bool DoPrintSitePrices
        {
            get { return _doPrintSitePrices; }
            set
            {
                if (_doPrintSitePrices == value) return;
                _doPrintSitePrices = value;
                NotifyOfPropertyChange("DoPrintSitePrices");
            }
        }

        /// <summary>
        /// De naam van het prognose-venster dat open moet
        /// </summary>
        [JsonProperty("FFTN")]
        [DatabaseField]
        [EnumNameField("ForecastForTypeName")]
        public string ForecastForTypeName
        {
            get { return _forecastForTypeName; }
            set
            {
                // Like ShowUnassignedIngredients, and unlike the other EnumNameField settings in
                // this file, this name has no resolved companion property. Only its own name is
                // notified.
                if (String.Equals(_forecastForTypeName, value, StringComparison.Ordinal)) return;
                _forecastForTypeName = value;
                NotifyOfPropertyChange("ForecastForTypeName");
            }
        }
        
        /// <summary>
        /// Toon alle ingredienten in het integratie rapport, zelfs de ingredienten
        /// die nog niet aan een kant gerelateerd zijn
        /// </summary>
        [JsonProperty("SUI")]
        [DatabaseField]
        [EnumNameField("ShowUnassignedIngredients")]
        public bool ShowUnassignedIngredients
        {
            get { return _showUnassignedIngredients; }
            set
            {
                if (_showUnassignedIngredients == value) return;
                _showUnassignedIngredients = value;
                NotifyOfPropertyChange("ShowUnassignedIngredients");
            }
        }

        /// <summary>
        /// Klant die wordt ingevoerd bij het rapport
        /// </summary>
        [JsonProperty("FLCus")]
        [FieldToken("Field_Customer")]
        [DatabaseField]
        [ProtectedField]
        public int? FeedingLivestockCustomerId
        {
            get { return _feedingLivestockCustomerId; }
            set
            {
                if (_feedingLivestockCustomerId == value) return;
                _feedingLivestockCustomerId = value;
                // The customer, equation, report definition and language ids for the feeding
                // livestock report all follow this id-plus-companion pattern. Each is resolved on
                // its own, and nothing here checks that the four fit together.
                NotifyOfPropertyChange("FeedingLivestockCustomer");
                NotifyOfPropertyChange("FeedingLivestockCustomerId");
            }
        }

        [JsonIgnore]
        public ListCustomer FeedingLivestockCustomer { get { return GetListObject<ListCustomer>(FeedingLivestockCustomerId, true); } }

        /// <summary>
        /// Berekeningswijze die de gebruiker in het rapport wil invoeren
        /// </summary>
        [JsonProperty("FLCal")]
        [DatabaseField]
        [EnumNameField("FeedingLivestockCalculationType")]
        public string FeedingLivestockCalculationTypeName
        {
            get { return _feedingLivestockCalculationTypeName; }
            set
            {
                if (String.Equals(_feedingLivestockCalculationTypeName, value, StringComparison.Ordinal)) return;
                _feedingLivestockCalculationTypeName = value;
                NotifyOfPropertyChange("FeedingLivestockCalculationType");
                NotifyOfPropertyChange("FeedingLivestockCalculationTypeName");
            }
        }

        /// <summary>
        /// Resolved through the generic NorrorelEnum.GetByName, not a static GetByName on the enum
        /// type as the two ingredient bases are. The result still depends only on the stored name.
        /// </summary>
        [JsonIgnore]
        public BestmixFeedingLivestockCalculationType FeedingLivestockCalculationType { get { return NorrorelEnum.GetByName<BestmixFeedingLivestockCalculationType>(FeedingLivestockCalculationTypeName); } }

        /// <summary>
        /// Equatie die de gebruiker in het rapport wil invoeren
        /// </summary>
        [JsonProperty("FLEqu")]
        [ProtectedField]
        [FieldToken("Field_Equation")]
        [DatabaseField]
        public int? FeedingLivestockEquationId
        {
            get { return _feedingLivestockEquationId; }
            set
            {
                if (_feedingLivestockEquationId == value) return;
                _feedingLivestockEquationId = value;
                NotifyOfPropertyChange("FeedingLivestockEquation");
                NotifyOfPropertyChange("FeedingLivestockEquationId");
            }
        }

        [JsonIgnore]
        public ListEquation FeedingLivestockEquation { get { return GetListObject<ListEquation>(FeedingLivestockEquationId, true); } }

        /// <summary>
        /// ReportDefinition die de gebruiker in het rapport wil invoeren
        /// </summary>
        [JsonProperty("FLRde")]
        [ProtectedField]
        [FieldToken("Field_ReportLanguage")]
        [DatabaseField]
        public int? FeedingLivestockReportDefinitionId
        {
            get { return _feedingLivestockReportDefinitionId; }
            set
            {
                if (_feedingLivestockReportDefinitionId == value) return;
                _feedingLivestockReportDefinitionId = value;
                NotifyOfPropertyChange("FeedingLivestockReportDefinition");
                NotifyOfPropertyChange("FeedingLivestockReportDefinitionId");
            }
        }

        [JsonIgnore]
        public ListReportDefinition FeedingLivestockReportDefinition { get { return GetListObject<ListReportDefinition>(FeedingLivestockReportDefinitionId, true); } }

        /// <summary>
        /// Taal die de gebruiker in het rapport wil invoeren
        /// </summary>
        [JsonProperty("FLRla")]
        [ProtectedField]
        [FieldToken("Field_ReportLanguage")]
        [DatabaseField]
        public int? FeedingLivestockReportLanguageId
        {
            get { return _feedingLivestockReportLanguageId; }
            set
            {
                if (_feedingLivestockReportLanguageId == value) return;
                _feedingLivestockReportLanguageId = value;
                NotifyOfPropertyChange("FeedingLivestockReportLanguage");
                NotifyOfPropertyChange("FeedingLivestockReportLanguageId");
            }
        }

        [JsonIgnore]
        public ListDataLanguage FeedingLivestockReportLanguage { get { return GetListObject<ListDataLanguage>(FeedingLivestockReportLanguageId, true); } }
        #endregion Reports

        #region ApprovePo
        /// <summary>
        /// Moet er na het bewerken van inkoop-orders een rapport gegenereerd worden
        /// </summary>
        [JsonProperty("ApGR")]
        [DatabaseField]
        [FieldToken("Field_GenerateReport")]
        public bool ApprovePoGenerateReport
        {
            get { return _approvePoGenerateReport; }
            set
            {
                // This flag and ApprovePoItemReportConfigurationId are stored independently.
                // Switching the flag off leaves the configuration id in place.
                if (_approvePoGenerateReport == value) return;
                _approvePoGenerateReport = value;
                NotifyOfPropertyChange("ApprovePoGenerateReport");
            }
        }

        /// <summary>
        /// Configuratie voor het genereren van rapporten bij het afhandelen van inkoop-orders
        /// </summary>
        [JsonProperty("IRCon")]
        [FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
        [ProtectedField]
        public int? ApprovePoItemReportConfigurationId
        {
            get { return _approvePoItemReportConfigurationId; }
            set
            {
                if (_approvePoItemReportConfigurationId == value) return;
                _approvePoItemReportConfigurationId = value;
                NotifyOfPropertyChange("ApprovePoItemReportConfiguration");
                NotifyOfPropertyChange("ApprovePoItemReportConfigurationId");
            }
        }

        /// <summary>
        /// Resolves to a ListConfiguration, the same list type as
        /// ExportProductionOrdersConfiguration. Both ids therefore select from one list of
        /// configurations.
        /// </summary>
        [JsonIgnore]
        public ListConfiguration ApprovePoItemReportConfiguration { get { return GetListObject<ListConfiguration>(ApprovePoItemReportConfigurationId, true); } }

        /// <summary>
        /// Moet er na het bewerken van inkoop-orders ook een export-bestand aangemaakt worden
        /// </summary>
        [JsonProperty("ApEx")]
        [DatabaseField]
        [FieldToken("Field_Exported")]
        public bool ApprovePoExport
        {
            get { return _approvePoExport; }
            set
            {
                // As with the report flag, turning export off does not clear
                // ExportProductionOrdersConfigurationId.
                if (_approvePoExport == value) return;
                _approvePoExport = value;
                NotifyOfPropertyChange("ApprovePoExport");
            }
        }
        
        /// <summary>
        /// Instelling voor het automatisch exporteren van een produktieorder
        /// </summary>
        [JsonProperty("EPOCon")]
        [FieldToken("Field_ExportConfiguration")]
        [DatabaseField]
        [ProtectedField]
        public int? ExportProductionOrdersConfigurationId
        {
            get { return _exportProductionOrdersConfigurationId; }
            set
            {
                if (_exportProductionOrdersConfigurationId == value) return;
                _exportProductionOrdersConfigurationId = value;
                NotifyOfPropertyChange("ExportProductionOrdersConfiguration");
                NotifyOfPropertyChange("ExportProductionOrdersConfigurationId");
            }
        }

        [JsonIgnore]
        public ListConfiguration ExportProductionOrdersConfiguration { get { return GetListObject<ListConfiguration>(ExportProductionOrdersConfigurationId, true); } }
        #endregion ApprovePo

        #region Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("vF")]
        [FieldToken("Field_From")]
        public double? VisualFrom
        {
            // VisualFrom, VisualTill and VisualStep lack DatabaseField and are carried only
            // through JSON, while From, Till and Step below carry it. The setters do not copy
            // values between the two sets.
            get { return _visualFrom; }
            set
            {
                // The static object.Equals boxes both nullable doubles, and two nulls count as
                // equal. Double.Equals also treats NaN as equal to NaN, so assigning NaN over NaN
                // raises nothing. Assigning 0.1 + 0.2 over 0.3 does count as a change, because the
                // two differ in the last bit.
                if (Equals(_visualFrom, value)) return;
                _visualFrom = value;
                NotifyOfPropertyChange("VisualFrom");
            }
        }

        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("vT")]
        [FieldToken("Field_Till")]
        public double? VisualTill
        {
            get { return _visualTill; }
            set
            {
                if (Equals(_visualTill, value)) return;
                _visualTill = value;
                NotifyOfPropertyChange("VisualTill");
            }
        }

        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("vS")]
        [FieldToken("Field_Step")]
        public double? VisualStep
        {
            get { return _visualStep; }
            set
            {
                if (Equals(_visualStep, value)) return;
                _visualStep = value;
                NotifyOfPropertyChange("VisualStep");
            }
        }

        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("F")]
        [DatabaseField]
        [FieldToken("Field_From")]
        public double? From
        {
            // Nothing here checks that From stays below Till or that Step is positive. A step of 0
            // or a reversed range is stored and notified like any other value.
            get { return _from; }
            set
            {
                if (Equals(_from, value)) return;
                _from = value;
                NotifyOfPropertyChange("From");
            }
        }

        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("T")]
        [DatabaseField]
        [FieldToken("Field_Till")]
        public double? Till
        {
            get { return _till; }
            set
            {
                if (Equals(_till, value)) return;
                _till = value;
                NotifyOfPropertyChange("Till");
            }
        }

        /// <summary>
        /// Visualisatie resultaat van analyse-overschrijding (optimalisatie)
        /// </summary>
        [JsonProperty("S")]
        [DatabaseField]
        [FieldToken("Field_Step")]
        public double? Step
        {
            get { return _step; }
            set
            {
                if (Equals(_step, value)) return;
                _step = value;
                NotifyOfPropertyChange("Step");
            }
        }
        #endregion

        /// <summary>
        /// Parameter voor het voorraadverlies
        /// </summary>
        [JsonProperty("SLoss")]
        [ProtectedField]
        [FieldToken("Field_StorageLoss")]
        [DatabaseField]
        public int? StorageLossId
        {
            get { return _storageLossId; }
            set
            {
                // StorageLossId sits outside the regions but follows the same pattern. Changing it
                // notifies the ListParameter companion StorageLoss and then itself.
                if (_storageLossId == value) return;
                _storageLossId = value;
                NotifyOfPropertyChange("StorageLoss");
                NotifyOfPropertyChange("StorageLossId");
            }
        }

        [JsonIgnore]
        public ListParameter StorageLoss { get { return GetListObject<ListParameter>(StorageLossId, true); } }

        /// <summary>
        /// ReportDefinition die als default gebruikt moet worden bij het rapport 'MaterialEvaluation'
        /// </summary>
        [JsonProperty("MERD")]
        [ProtectedField]
        [FieldToken("Field_ReportDefinition")]
        [DatabaseField]
        public int? MaterialEvaluationReportDefinitionId
        {
            get { return _materialEvaluationReportDefinitionId; }
            set
            {
                if (_materialEvaluationReportDefinitionId == value) return;
                _materialEvaluationReportDefinitionId = value;
                NotifyOfPropertyChange("MaterialEvaluationReportDefinition");
                NotifyOfPropertyChange("MaterialEvaluationReportDefinitionId");
            }
        }

        /// <summary>
        /// Resolved on each read like the other report definitions. The feeding livestock report
        /// keeps its own, separate definition id.
        /// </summary>
        [JsonIgnore]
        public ListReportDefinition MaterialEvaluationReportDefinition { get { return GetListObject<ListReportDefinition>(MaterialEvaluationReportDefinitionId, true); } }

        /// <summary>
        /// Deze ingredienten staan voorgedefinieerd in het rapport Materiaalevaluatie
        /// </summary>
        [DatabaseField]
        [JsonProperty("MEIC")]
        public ConfigurationMaterialEvaluationIngredientCollection MaterialEvaluationIngredientCollection
        {
            get { return _materialEvaluationIngredientCollection; }
            set
            {
                // As with the report path collection, only assigning a different collection raises
                // the notification. Editing the predefined ingredients in place goes unannounced
                // here.
                if (Equals(_materialEvaluationIngredientCollection, value)) return;
                _materialEvaluationIngredientCollection = value;
                NotifyOfPropertyChange("MaterialEvaluationIngredientCollection");
            }
        }

        /// <summary>
        /// Dimensie die standaard gebruikt wordt bij het maken van een kopie dat specifiek op die dimensie gaat werken.
        /// </summary>
        [JsonProperty("DimFrom")]
        [FieldToken("Field_DimensionToCopyFrom")]
        [DatabaseField]
        public int? DimensionToCopyFromId
        {
            get { return _dimensionToCopyFromId; }
            set
            {
                // This is the only id setting in this file without ProtectedField. Its setter
                // otherwise behaves like the others.
                if (_dimensionToCopyFromId == value) return;
                _dimensionToCopyFromId = value;
                NotifyOfPropertyChange("DimensionToCopyFrom");
                NotifyOfPropertyChange("DimensionToCopyFromId");
            }
        }

        /// <summary>
        /// Resolved on demand, so a change in the dimension list itself shows up on the next read
        /// but is not announced by this class.
        /// </summary>
        [JsonIgnore]
        public ListDimension DimensionToCopyFrom { get { return GetListObject<ListDimension>(DimensionToCopyFromId, true); } }

        /// <summary>
        /// Moeten de waarden van de sub-recepturen ook gecopieerd worden
        /// bij het maken van een kopie van een equatie-object
        /// </summary>
        [JsonProperty("CopySubRec")]
        [DatabaseField]
        [FieldToken("Field_CopyValuesOfSubRecipes")]
        public bool CopyValuesOfSubRecipes
        {
            get { return _copyValuesOfSubRecipes; }
            set
            {
                if (_copyValuesOfSubRecipes == value) return;
                _copyValuesOfSubRecipes = value;
                NotifyOfPropertyChange("CopyValuesOfSubRecipes");
            }
        }

        /// <summary>
        /// De naam van het type waarmee in het rapport de afwijking vergeleken moet worden
        /// </summary>
        [JsonProperty("Devi")]
        [DatabaseField]
        [FieldToken("UiLabel_Deviation")]
        public string DeviationType
        {
            get { return _deviationType; }
            set
            {
                if (String.Equals(_deviationType, value, StringComparison.Ordinal)) return;
                _deviationType = value;
                // nameof ties the notified name to the property at compile time, so a rename
                // updates it. The other properties in this file use string literals instead.
                NotifyOfPropertyChange(nameof(DeviationType));
            }
        }

        /// <summary>
        /// De naam van het type waarmee in het rapport de validatie vergeleken moet worden
        /// </summary>
        [JsonProperty("ValTy")]
        [DatabaseField]
        [FieldToken("UiLabel_Validate")]
        public string ValidateType
        {
            get { return _validateType; }
            set
            {
                if (String.Equals(_validateType, value, StringComparison.Ordinal)) return;
                _validateType = value;
                // A display-value member is notified before ValidateType itself, so text derived
                // from this type name refreshes when it changes. DeviationType has no such
                // companion and raises only its own name.
                NotifyOfPropertyChange(nameof(RecipeNutrientDeviationReportValidateTypeDisplayValue));
                NotifyOfPropertyChange(nameof(ValidateType));
            }
        }
    }
}
