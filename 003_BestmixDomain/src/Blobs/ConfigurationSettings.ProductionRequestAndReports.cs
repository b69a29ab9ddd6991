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
            get { return ruq; }
            set
            {
                // Setting the same value returns early, so listeners only hear of real changes.
                if (ruq == value) return;
                ruq = value;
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
            get { return rur; }
            set
            {
                if (rur == value) return;
                rur = value;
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
            get { return rus; }
            set
            {
                // DateTime? Equals holds both null and the value checks, so setting null twice
                // gives no notification and a null value never causes a NullReferenceException.
                if (rus.Equals(value)) return;
                rus = value;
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
            get { return rut; }
            set
            {
                // Same null-safe check as ChangeProductionDate; this local value has no
                // DatabaseField, so it is only kept in the JSON blob.
                if (rut.Equals(value)) return;
                rut = value;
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
            get { return ruu; }
            set
            {
                if (ruu == value) return;
                ruu = value;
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
            // A null id leaves ChangeProductionLine with no production line; the lookup is made on
            // every read and nothing is cached here.
            get { return ruv; }
            set
            {
                if (ruv == value) return;
                ruv = value;
                // A new id means the ChangeProductionLine list object has to be looked up again.
                NotifyOfPropertyChange("ChangeProductionLine");
                // Listeners bound to the ChangeProductionLine lookup are told first, because that
                // property has no setter and its value comes from this id.
                NotifyOfPropertyChange("ChangeProductionLineId");
            }
        }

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
            get { return ruw; }
            set
            {
                if (ruw == value) return;
                ruw = value;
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
            get { return rux; }
            set
            {
                if (rux == value) return;
                rux = value;
                // The lookup property is told before the id, the same order every id setter here
                // uses.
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
            get { return ruy; }
            set
            {
                if (ruy == value) return;
                ruy = value;
                // This id drives the lookup of the concentrate price list, which is kept apart
                // from the normal price list.
                NotifyOfPropertyChange("ChangeIngredientPriceListConcentrate");
                NotifyOfPropertyChange("ChangeIngredientPriceListConcentrateId");
            }
        }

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
            get { return ruz; }
            set
            {
                // Ordinal comparison; the name is kept as text so the JSON holds the enum name,
                // and IngredientDetailPriceBase is resolved from it on each read.
                if (String.Equals(ruz, value, StringComparison.Ordinal)) return;
                ruz = value;
                // The typed IngredientDetailPriceBase is read from this name, so it is told of the
                // change first.
                NotifyOfPropertyChange("IngredientDetailPriceBase");
                NotifyOfPropertyChange("IngredientDetailPriceBaseName");
            }
        }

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
            get { return rva; }
            set
            {
                if (String.Equals(rva, value, StringComparison.Ordinal)) return;
                rva = value;
                // The typed IngredientDetailAnalysisBase depends on this name.
                NotifyOfPropertyChange("IngredientDetailAnalysisBase");
                NotifyOfPropertyChange("IngredientDetailAnalysisBaseName");
            }
        }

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
            get { return rvb; }
            set
            {
                // Equals here compares the collection references, or whatever Equals the
                // collection defines, not item by item; changing items inside the same collection
                // raises no notification from this setter.
                if (Equals(rvb, value)) return;
                rvb = value;
                // AutoProcessReport is not a field of its own here but depends on this collection,
                // so it is told of the change first.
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
            get { return rvc; }
            set
            {
                if (rvc == value) return;
                rvc = value;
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
            get { return rvd; }
            set
            {
                // Ordinal comparison; ForecastForTypeName has no lookup property of its own, so
                // only its own name is reported.
                if (String.Equals(rvd, value, StringComparison.Ordinal)) return;
                rvd = value;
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
            get { return rve; }
            set
            {
                if (rve == value) return;
                rve = value;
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
            get { return rvf; }
            set
            {
                if (rvf == value) return;
                rvf = value;
                // The lookup property that depends on this id is told of the change as well.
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
            get { return rvg; }
            set
            {
                if (String.Equals(rvg, value, StringComparison.Ordinal)) return;
                rvg = value;
                // The typed FeedingLivestockCalculationType is resolved from this name, so both
                // are told of the change.
                NotifyOfPropertyChange("FeedingLivestockCalculationType");
                NotifyOfPropertyChange("FeedingLivestockCalculationTypeName");
            }
        }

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
            get { return rvh; }
            set
            {
                if (rvh == value) return;
                rvh = value;
                // The lookup property that depends on this id is told of the change as well.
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
            get { return rvi; }
            set
            {
                if (rvi == value) return;
                rvi = value;
                // The lookup property that depends on this id is told of the change as well.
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
            get { return rvj; }
            set
            {
                if (rvj == value) return;
                rvj = value;
                // The lookup property that depends on this id is told of the change as well.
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
            get { return rvk; }
            set
            {
                if (rvk == value) return;
                rvk = value;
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
            get { return rvl; }
            set
            {
                if (rvl == value) return;
                rvl = value;
                // The lookup property that depends on this id is told of the change as well.
                NotifyOfPropertyChange("ApprovePoItemReportConfiguration");
                NotifyOfPropertyChange("ApprovePoItemReportConfigurationId");
            }
        }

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
            get { return rvm; }
            set
            {
                if (rvm == value) return;
                rvm = value;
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
            get { return rvn; }
            set
            {
                if (rvn == value) return;
                rvn = value;
                // The lookup property that depends on this id is told of the change as well.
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
            // VisualFrom, VisualTill and VisualStep have no DatabaseField, so they are only kept
            // in the JSON blob, unlike From, Till and Step.
            get { return rvo; }
            set
            {
                // object.Equals on boxed double? values: two nulls are equal, and NaN equals NaN,
                // so setting NaN again gives no notification.
                if (Equals(rvo, value)) return;
                rvo = value;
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
            get { return rvp; }
            set
            {
                if (Equals(rvp, value)) return;
                rvp = value;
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
            get { return rvq; }
            set
            {
                if (Equals(rvq, value)) return;
                rvq = value;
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
            get { return rvr; }
            set
            {
                // Boxed Equals: null to null and the same value give no notification; From, Till
                // and Step are also written as database fields.
                if (Equals(rvr, value)) return;
                rvr = value;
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
            get { return rvs; }
            set
            {
                if (Equals(rvs, value)) return;
                rvs = value;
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
            get { return rvt; }
            set
            {
                if (Equals(rvt, value)) return;
                rvt = value;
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
            get { return rvu; }
            set
            {
                if (rvu == value) return;
                rvu = value;
                // The lookup property that depends on this id is told of the change as well.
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
            get { return rvv; }
            set
            {
                if (rvv == value) return;
                rvv = value;
                // The lookup property that depends on this id is told of the change as well.
                NotifyOfPropertyChange("MaterialEvaluationReportDefinition");
                NotifyOfPropertyChange("MaterialEvaluationReportDefinitionId");
            }
        }

        [JsonIgnore]
        public ListReportDefinition MaterialEvaluationReportDefinition { get { return GetListObject<ListReportDefinition>(MaterialEvaluationReportDefinitionId, true); } }

        /// <summary>
        /// Deze ingredienten staan voorgedefinieerd in het rapport Materiaalevaluatie
        /// </summary>
        [DatabaseField]
        [JsonProperty("MEIC")]
        public ConfigurationMaterialEvaluationIngredientCollection MaterialEvaluationIngredientCollection
        {
            get { return rvw; }
            set
            {
                // Only replacing the whole collection raises the notification; items added to or
                // removed from the same instance are not reported by this setter.
                if (Equals(rvw, value)) return;
                rvw = value;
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
            get { return rvx; }
            set
            {
                if (rvx == value) return;
                rvx = value;
                // The lookup property that depends on this id is told of the change as well, even
                // though this id has no ProtectedField attribute, unlike the other ids.
                NotifyOfPropertyChange("DimensionToCopyFrom");
                NotifyOfPropertyChange("DimensionToCopyFromId");
            }
        }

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
            get { return rvy; }
            set
            {
                if (rvy == value) return;
                rvy = value;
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
            get { return rvz; }
            set
            {
                // Ordinal comparison, so a change in case alone is a real change; null and an
                // empty string count as different values.
                if (String.Equals(rvz, value, StringComparison.Ordinal)) return;
                rvz = value;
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
            get { return rwa; }
            set
            {
                // Ordinal comparison: a value that differs only in case counts as a change and
                // raises both notifications.
                if (String.Equals(rwa, value, StringComparison.Ordinal)) return;
                rwa = value;
                // RecipeNutrientDeviationReportValidateTypeDisplayValue has no backing field of
                // its own here and is worked out from ValidateType, so it is told of the change as
                // well.
                NotifyOfPropertyChange(nameof(RecipeNutrientDeviationReportValidateTypeDisplayValue));
                NotifyOfPropertyChange(nameof(ValidateType));
            }
        }
    }
}
