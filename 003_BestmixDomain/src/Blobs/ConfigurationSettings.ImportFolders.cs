using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    ///     Configuration settings.
    /// </summary>
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        /// <summary>
        /// The JSON key "DCLVBU" is the name this flag is stored under, not the property name.
        /// Renaming the key leaves previously saved settings unread, and the flag falls back to its
        /// default. The same holds for every JsonProperty key in this class.
        /// </summary>
        [JsonProperty("DCLVBU")]
        [FieldToken("UiLabel_DeleteClaimValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteClaimValuesBeforeUpdate
        {
            get
            {
                return roz;
            }
            set
            {
                // An unchanged value returns before assignment, so no change notification is
                // raised. Listeners only hear about real changes, and setting the same value twice
                // is a no-op. Every setter in this class follows this rule.
                if (roz == value) return;

                roz = value;
                NotifyOfPropertyChange("DeleteClaimValuesBeforeUpdate");
            }
        }

        [JsonProperty("DCBU")]
        [FieldToken("UiLabel_DeleteConstraintsBeforeUpdate")]
        [DatabaseField]
        public bool DeleteConstraintsBeforeUpdate
        {
            get
            {
                return rpa;
            }
            set
            {
                if (rpa == value) return;

                rpa = value;
                NotifyOfPropertyChange("DeleteConstraintsBeforeUpdate");
            }
        }

        [JsonProperty("DPBU")]
        [FieldToken("UiLabel_DeletePricesBeforeUpdate")]
        [DatabaseField]
        public bool DeletePricesBeforeUpdate
        {
            get
            {
                return rpb;
            }
            set
            {
                if (rpb == value) return;

                rpb = value;
                NotifyOfPropertyChange("DeletePricesBeforeUpdate");
            }
        }

        /// <summary>
        /// When set, lots missing from the import file are archived. UnarchiveLotsPresentImportFile
        /// is the counterpart for lots that are present in the file. The two flags are stored
        /// independently.
        /// </summary>
        [JsonProperty("IFAL")]
        [DatabaseField]
        [FieldToken("UiLabel_ArchiveLotsNotPresentImportFile")]
        public bool ArchiveLotsNotPresentImportFile
        {
            get
            {
                return rpc;
            }
            set
            {
                if (rpc == value) return;

                rpc = value;
                NotifyOfPropertyChange("ArchiveLotsNotPresentImportFile");
            }
        }

        /// <summary>
        /// This flag is independent of ArchiveLotsNotPresentImportFile, and the shown code enforces
        /// no combination of the two.
        /// </summary>
        [JsonProperty("IFUL")]
        [DatabaseField]
        [FieldToken("UiLabel_UnarchiveLotsPresentImportFile")]
        public bool UnarchiveLotsPresentImportFile
        {
            get
            {
                return rpd;
            }
            set
            {
                if (rpd == value) return;

                rpd = value;
                NotifyOfPropertyChange("UnarchiveLotsPresentImportFile");
            }
        }

        /// <summary>
        /// The id refers to a nutrient selection table list object. The ProtectedField attribute is
        /// applied only to the id-valued settings in this class, not to the boolean flags.
        /// </summary>
        [JsonProperty("NstLA")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_NstLotAnalysis")]
        public int? NstLotAnalysisId
        {
            get
            {
                return rpe;
            }
            set
            {
                // Nullable comparison: null == null is true, so clearing an already empty id
                // raises nothing. Going from 5 to null, or from null to 5, counts as a change and
                // notifies.
                if (rpe == value) return;

                rpe = value;
                // Both names are raised because NstLotAnalysis is computed from this id and has no
                // setter of its own. Without the first call, bindings to the resolved object would
                // keep showing the old selection after the id changes.
                NotifyOfPropertyChange("NstLotAnalysis");
                NotifyOfPropertyChange("NstLotAnalysisId");
            }
        }
        /// <summary>
        /// This property is not serialized; only the id is persisted under "NstLA". It is resolved
        /// through GetListObject on every read, so a null id or a changed id is reflected without
        /// any cached copy to refresh.
        /// </summary>
        [JsonIgnore]
        public ListNutrientSelectionTable NstLotAnalysis => GetListObject<ListNutrientSelectionTable>(NstLotAnalysisId, true);


        /// <summary>
        /// This flag concerns exported production orders rather than imports. It shares the same
        /// persistence and notification pattern as the other settings.
        /// </summary>
        [JsonProperty("EAPO")]
        [DatabaseField]
        [FieldToken("UiLabel_ArchiveExportedProductionOrders")]
        public bool ArchiveExportedProductionOrders
        {
            get
            {
                return rpf;
            }
            set
            {
                if (rpf == value) return;

                rpf = value;
                NotifyOfPropertyChange("ArchiveExportedProductionOrders");
            }
        }

        [JsonProperty("DPVBU")]
        [FieldToken("UiLabel_DeleteParameterValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteParameterValuesBeforeUpdate
        {
            get
            {
                return rpg;
            }
            set
            {
                if (rpg == value) return;

                rpg = value;
                NotifyOfPropertyChange("DeleteParameterValuesBeforeUpdate");
            }
        }

        [JsonProperty("DSAVBU")]
        [FieldToken("UiLabel_DeleteSiteAnalysisValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteSiteAnalysisValuesBeforeUpdate
        {
            get
            {
                return rph;
            }
            set
            {
                if (rph == value) return;

                rph = value;
                NotifyOfPropertyChange("DeleteSiteAnalysisValuesBeforeUpdate");
            }
        }

        [JsonProperty("DCAVBU")]
        [FieldToken("UiLabel_DeleteCustomerAnalysisValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteCustomerAnalysisValuesBeforeUpdate
        {
            get
            {
                return rpi;
            }
            set
            {
                if (rpi == value) return;

                rpi = value;
                NotifyOfPropertyChange("DeleteCustomerAnalysisValuesBeforeUpdate");
            }
        }

        [JsonProperty("DDVBU")]
        [FieldToken("UiLabel_DeleteDeclarationValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteDeclarationValuesBeforeUpdate
        {
            get
            {
                return rpj;
            }
            set
            {
                if (rpj == value) return;

                rpj = value;
                NotifyOfPropertyChange("DeleteDeclarationValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// This is the folder id for imported ingredient price lists. A null id means no folder is
        /// configured. The ListFolder is resolved from this id below.
        /// </summary>
        [JsonProperty("IIPF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_IngredientPriceListFolder")]
        public int? ImportIngredientPriceListFolderId
        {
            get
            {
                return rpk;
            }
            set
            {
                if (rpk == value) return;

                rpk = value;
                // The derived folder property is notified before the id, following the same order
                // as the other id setters. Both must be raised for bindings on either name to
                // update.
                NotifyOfPropertyChange("ImportIngredientPriceListFolder");
                NotifyOfPropertyChange("ImportIngredientPriceListFolderId");
            }
        }
        /// <summary>
        /// This property is not serialized. It is recomputed from ImportIngredientPriceListFolderId
        /// on each access.
        /// </summary>
        [JsonIgnore]
        public ListFolder ImportIngredientPriceListFolder => GetListObject<ListFolder>(ImportIngredientPriceListFolderId, true);


        /// <summary>
        /// The base, site and customer price deletion flags are separate from
        /// DeletePricesBeforeUpdate and from each other. Each has its own key and notification.
        /// </summary>
        [JsonProperty("IDelIngBase")]
        [FieldToken("UiLabel_DeleteIngredientBasePricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientBasePricesBeforeUpdate
        {
            get
            {
                return rpl;
            }
            set
            {
                if (rpl == value) return;

                rpl = value;
                NotifyOfPropertyChange("ImportDeleteIngredientBasePricesBeforeUpdate");
            }
        }

        [JsonProperty("IDelIngSite")]
        [FieldToken("UiLabel_DeleteIngredientSitePricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientSitePricesBeforeUpdate
        {
            get
            {
                return rpm;
            }
            set
            {
                if (rpm == value) return;

                rpm = value;
                NotifyOfPropertyChange("ImportDeleteIngredientSitePricesBeforeUpdate");
            }
        }

        [JsonProperty("IDelIngCust")]
        [FieldToken("UiLabel_DeleteIngredientCustomerPricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientCustomerPricesBeforeUpdate
        {
            get
            {
                return rpn;
            }
            set
            {
                if (rpn == value) return;

                rpn = value;
                NotifyOfPropertyChange("ImportDeleteIngredientCustomerPricesBeforeUpdate");
            }
        }

        /// <summary>
        /// The property name speaks of minimum and maximum, while the label token refers to
        /// consumption constraints. Both name the same stored flag, "IDelMinMax".
        /// </summary>
        [JsonProperty("IDelMinMax")]
        [DatabaseField]
        [FieldToken("UiLabel_DeleteConsumptionConstraintsBeforeUpdate")]
        public bool ImportDeleteMinimumAndMaximumBeforeUpdate
        {
            get
            {
                return rpo;
            }
            set
            {
                if (rpo == value) return;

                rpo = value;
                NotifyOfPropertyChange("ImportDeleteMinimumAndMaximumBeforeUpdate");
            }
        }

        /// <summary>
        /// This is the only setting here without a FieldToken attribute. It is still stored through
        /// DatabaseField and JSON key "SIPP".
        /// </summary>
        [JsonProperty("SIPP")]
        [DatabaseField]
        public bool ShowImportPreviewPage
        {
            get
            {
                return rpp;
            }
            set
            {
                if (rpp == value) return;

                rpp = value;
                NotifyOfPropertyChange("ShowImportPreviewPage");
            }
        }

        [JsonProperty("IRDF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ReportDefinitionFolder")]
        public int? ImportReportDefinitionFolderId
        {
            get
            {
                return rpq;
            }
            set
            {
                if (rpq == value) return;

                rpq = value;
                NotifyOfPropertyChange("ImportReportDefinitionFolder");
                NotifyOfPropertyChange("ImportReportDefinitionFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportReportDefinitionFolder => GetListObject<ListFolder>(ImportReportDefinitionFolderId, true);


        [JsonProperty("ITLF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_TextLibraryFolder")]
        public int? ImportTextLibraryFolderId
        {
            get
            {
                return rpr;
            }
            set
            {
                if (rpr == value) return;

                rpr = value;
                NotifyOfPropertyChange("ImportTextLibraryFolder");
                NotifyOfPropertyChange("ImportTextLibraryFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportTextLibraryFolder => GetListObject<ListFolder>(ImportTextLibraryFolderId, true);


        [JsonProperty("IEF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_EquationFolder")]
        public int? ImportEquationFolderId
        {
            get
            {
                return rps;
            }
            set
            {
                if (rps == value) return;

                rps = value;
                NotifyOfPropertyChange("ImportEquationFolder");
                NotifyOfPropertyChange("ImportEquationFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportEquationFolder => GetListObject<ListFolder>(ImportEquationFolderId, true);


        [JsonProperty("IPF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ParameterFolder")]
        public int? ImportParameterFolderId
        {
            get
            {
                return rpt;
            }
            set
            {
                if (rpt == value) return;

                rpt = value;
                NotifyOfPropertyChange("ImportParameterFolder");
                NotifyOfPropertyChange("ImportParameterFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportParameterFolder => GetListObject<ListFolder>(ImportParameterFolderId, true);


        [JsonProperty("INF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_NutrientFolder")]
        public int? ImportNutrientFolderId
        {
            get
            {
                return rpu;
            }
            set
            {
                if (rpu == value) return;

                rpu = value;
                NotifyOfPropertyChange("ImportNutrientFolder");
                NotifyOfPropertyChange("ImportNutrientFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNutrientFolder => GetListObject<ListFolder>(ImportNutrientFolderId, true);


        [JsonProperty("ICF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_CoefficientFolder")]
        public int? ImportCoefficientFolderId
        {
            get
            {
                return rpv;
            }
            set
            {
                if (rpv == value) return;

                rpv = value;
                NotifyOfPropertyChange("ImportCoefficientFolder");
                NotifyOfPropertyChange("ImportCoefficientFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportCoefficientFolder => GetListObject<ListFolder>(ImportCoefficientFolderId, true);


        [JsonProperty("ILTF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_LookupTableFolder")]
        public int? ImportLookupTableFolderId
        {
            get
            {
                return rpw;
            }
            set
            {
                if (rpw == value) return;

                rpw = value;
                NotifyOfPropertyChange("ImportLookupTableFolder");
                NotifyOfPropertyChange("ImportLookupTableFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportLookupTableFolder => GetListObject<ListFolder>(ImportLookupTableFolderId, true);


        [JsonProperty("IUSF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_UnitSystemFolder")]
        public int? ImportUnitSystemFolderId
        {
            get
            {
                return rpx;
            }
            set
            {
                if (rpx == value) return;

                rpx = value;
                NotifyOfPropertyChange("ImportUnitSystemFolder");
                NotifyOfPropertyChange("ImportUnitSystemFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportUnitSystemFolder => GetListObject<ListFolder>(ImportUnitSystemFolderId, true);


        /// <summary>
        /// The ImportUpdate flags for parameter, nutrient, coefficient, lookup table and unit
        /// system are each stored under their own key. Changing one never raises notifications for
        /// the others.
        /// </summary>
        [JsonProperty("IUP")]
        [FieldToken("UiLabel_UpdateParameter")]
        [DatabaseField]
        public bool ImportUpdateParameter
        {
            get
            {
                return rpy;
            }
            set
            {
                if (rpy == value) return;

                rpy = value;
                NotifyOfPropertyChange("ImportUpdateParameter");
            }
        }

        [JsonProperty("IUN")]
        [FieldToken("UiLabel_UpdateNutrient")]
        [DatabaseField]
        public bool ImportUpdateNutrient
        {
            get
            {
                return rpz;
            }
            set
            {
                if (rpz == value) return;

                rpz = value;
                NotifyOfPropertyChange("ImportUpdateNutrient");
            }
        }

        [JsonProperty("IUC")]
        [FieldToken("UiLabel_UpdateCoefficient")]
        [DatabaseField]
        public bool ImportUpdateCoefficient
        {
            get
            {
                return rqa;
            }
            set
            {
                if (rqa == value) return;

                rqa = value;
                NotifyOfPropertyChange("ImportUpdateCoefficient");
            }
        }

        [JsonProperty("IULT")]
        [FieldToken("UiLabel_UpdateLookupTable")]
        [DatabaseField]
        public bool ImportUpdateLookupTable
        {
            get
            {
                return rqb;
            }
            set
            {
                if (rqb == value) return;

                rqb = value;
                NotifyOfPropertyChange("ImportUpdateLookupTable");
            }
        }

        [JsonProperty("IUUS")]
        [FieldToken("UiLabel_UpdateUnitSystem")]
        [DatabaseField]
        public bool ImportUpdateUnitSystem
        {
            get
            {
                return rqc;
            }
            set
            {
                if (rqc == value) return;

                rqc = value;
                NotifyOfPropertyChange("ImportUpdateUnitSystem");
            }
        }

        /// <summary>
        /// This and ImportIncompleteSampleFolderId share the label token "UiLabel_SampleFolder" but
        /// are stored under different keys, "INSF" and "IISF". They are separate settings.
        /// </summary>
        [JsonProperty("INSF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_SampleFolder")]
        public int? ImportNewSampleFolderId
        {
            get
            {
                return rqd;
            }
            set
            {
                if (rqd == value) return;

                rqd = value;
                NotifyOfPropertyChange("ImportNewSampleFolder");
                NotifyOfPropertyChange("ImportNewSampleFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNewSampleFolder => GetListObject<ListFolder>(ImportNewSampleFolderId, true);


        [JsonProperty("INIF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewIngredients")]
        public int? ImportNewIngredientsFolderId
        {
            get
            {
                return rqe;
            }
            set
            {
                if (rqe == value) return;

                rqe = value;
                NotifyOfPropertyChange("ImportNewIngredientsFolder");
                NotifyOfPropertyChange("ImportNewIngredientsFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNewIngredientsFolder => GetListObject<ListFolder>(ImportNewIngredientsFolderId, true);


        /// <summary>
        /// This is the folder for incomplete samples. It has the same label token as
        /// ImportNewSampleFolderId, so only the property name and the JSON key tell them apart.
        /// </summary>
        [JsonProperty("IISF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_SampleFolder")]
        public int? ImportIncompleteSampleFolderId
        {
            get
            {
                return rqf;
            }
            set
            {
                if (rqf == value) return;

                rqf = value;
                NotifyOfPropertyChange("ImportIncompleteSampleFolder");
                NotifyOfPropertyChange("ImportIncompleteSampleFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportIncompleteSampleFolder => GetListObject<ListFolder>(ImportIncompleteSampleFolderId, true);


        /// <summary>
        /// This is an ingredient id, not a folder id. It resolves to a ListIngredient rather than a
        /// ListFolder.
        /// </summary>
        [JsonProperty("IIng")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_IngredientInFile")]
        public int? ImportIngredientId
        {
            get
            {
                return rqg;
            }
            set
            {
                if (rqg == value) return;

                rqg = value;
                // ImportIngredient is derived from this id, so it is notified alongside the id.
                NotifyOfPropertyChange("ImportIngredient");
                NotifyOfPropertyChange("ImportIngredientId");
            }
        }
        /// <summary>
        /// This property is not serialized. It is resolved from ImportIngredientId on each read, in
        /// the same way as the folder lookups.
        /// </summary>
        [JsonIgnore]
        public ListIngredient ImportIngredient => GetListObject<ListIngredient>(ImportIngredientId, true);

        /// <summary>
        /// This is the folder that receives newly imported lots. A null id means none is
        /// configured.
        /// </summary>
        [JsonProperty("INLF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewLots")]
        public int? ImportNewLotFolderId
        {
            get
            {
                return rqh;
            }
            set
            {
                if (rqh == value) return;

                rqh = value;
                NotifyOfPropertyChange("ImportNewLotFolder");
                NotifyOfPropertyChange("ImportNewLotFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNewLotFolder => GetListObject<ListFolder>(ImportNewLotFolderId, true);
    }
}
