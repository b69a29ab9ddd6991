/*
 * Holds the import and export options of the configuration settings blob as properties that can be
 * bound, serialized and stored. Every property follows one pattern. The getter returns a private
 * field. The setter returns early when the value is unchanged; otherwise it stores the value and
 * raises a change notification by name. Flags are plain bools. References to folders, a nutrient
 * selection table and an ingredient are kept as nullable int ids. Each id has a read-only
 * companion that resolves it through GetListObject. That companion is kept out of JSON, so only
 * the id is saved.
 */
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
        /// The JsonProperty key, not the property name, is what appears in serialized settings.
        /// Renaming the property keeps stored data readable, but changing "DCLVBU" means older JSON
        /// no longer fills this flag, and it keeps whatever value the object held before
        /// deserialization.
        /// </summary>
        [JsonProperty("DCLVBU")]
        [FieldToken("UiLabel_DeleteClaimValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteClaimValuesBeforeUpdate
        {
            // The getter does no work of its own, so reading the flag never raises a notification
            // or resolves anything.
            get
            {
                return _deleteClaimValuesBeforeUpdate;
            }
            set
            {
                // The early return keeps listeners quiet when nothing changes. If the flag is
                // false and false is assigned, nothing happens. If true is assigned, the field is
                // set and one notification goes out.
                if (_deleteClaimValuesBeforeUpdate == value) return;

                _deleteClaimValuesBeforeUpdate = value;
                // The name passed here is a literal string. It must match the property name
                // exactly, or bound listeners receive a notification for a name they do not watch
                // and show a stale value.
                NotifyOfPropertyChange("DeleteClaimValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// Same compare, assign and notify pattern as the previous flag, stored under the key
        /// "DCBU".
        /// </summary>
        [JsonProperty("DCBU")]
        [FieldToken("UiLabel_DeleteConstraintsBeforeUpdate")]
        [DatabaseField]
        public bool DeleteConstraintsBeforeUpdate
        {
            get
            {
                return _deleteConstraintsBeforeUpdate;
            }
            set
            {
                if (_deleteConstraintsBeforeUpdate == value) return;

                _deleteConstraintsBeforeUpdate = value;
                NotifyOfPropertyChange("DeleteConstraintsBeforeUpdate");
            }
        }

        /// <summary>
        /// Price deletion flag, serialized under "DPBU". The notification name must stay in step
        /// with the property name if either is renamed.
        /// </summary>
        [JsonProperty("DPBU")]
        [FieldToken("UiLabel_DeletePricesBeforeUpdate")]
        [DatabaseField]
        public bool DeletePricesBeforeUpdate
        {
            get
            {
                return _deletePricesBeforeUpdate;
            }
            set
            {
                if (_deletePricesBeforeUpdate == value) return;

                _deletePricesBeforeUpdate = value;
                NotifyOfPropertyChange("DeletePricesBeforeUpdate");
            }
        }

        /// <summary>
        /// The attribute order differs from the delete flags above (DatabaseField before
        /// FieldToken), but it has no effect on the get and set behaviour, which matches the other
        /// bools.
        /// </summary>
        [JsonProperty("IFAL")]
        [DatabaseField]
        [FieldToken("UiLabel_ArchiveLotsNotPresentImportFile")]
        public bool ArchiveLotsNotPresentImportFile
        {
            get
            {
                return _archiveLotsNotPresentImportFile;
            }
            set
            {
                if (_archiveLotsNotPresentImportFile == value) return;

                _archiveLotsNotPresentImportFile = value;
                NotifyOfPropertyChange("ArchiveLotsNotPresentImportFile");
            }
        }

        /// <summary>
        /// Stored under "IFUL". It and the previous flag are two separate bools, and nothing in
        /// this code stops both from being true at once.
        /// </summary>
        [JsonProperty("IFUL")]
        [DatabaseField]
        [FieldToken("UiLabel_UnarchiveLotsPresentImportFile")]
        public bool UnarchiveLotsPresentImportFile
        {
            get
            {
                return _unarchiveLotsPresentImportFile;
            }
            set
            {
                if (_unarchiveLotsPresentImportFile == value) return;

                _unarchiveLotsPresentImportFile = value;
                NotifyOfPropertyChange("UnarchiveLotsPresentImportFile");
            }
        }

        /// <summary>
        /// Unlike the bool flags, this nullable id carries ProtectedField, as does every int? id in
        /// this class. Null means no table is selected, and it is a distinct state from any numeric
        /// id.
        /// </summary>
        [JsonProperty("NstLA")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_NstLotAnalysis")]
        public int? NstLotAnalysisId
        {
            get
            {
                return _nstLotAnalysisId;
            }
            set
            {
                // This uses lifted equality on int?. null == null and 7 == 7 return early, while
                // null to 7 or 7 to null both count as changes and fall through to the assignment.
                if (_nstLotAnalysisId == value) return;

                _nstLotAnalysisId = value;
                // Two names are raised because NstLotAnalysis has no setter of its own and changes
                // only through this id. Without the first notification, views bound to the
                // resolved table would keep showing the old object.
                NotifyOfPropertyChange("NstLotAnalysis");
                NotifyOfPropertyChange("NstLotAnalysisId");
            }
        }
        /// <summary>
        /// The getter calls GetListObject on every read with the current id and true; the property
        /// itself caches nothing. JsonIgnore keeps the resolved object out of the serialized blob,
        /// so only the "NstLA" id is persisted.
        /// </summary>
        [JsonIgnore]
        public ListNutrientSelectionTable NstLotAnalysis => GetListObject<ListNutrientSelectionTable>(NstLotAnalysisId, true);


        /// <summary>
        /// This flag belongs to the export side, but it follows the same pattern and persistence
        /// attributes as the import flags.
        /// </summary>
        [JsonProperty("EAPO")]
        [DatabaseField]
        [FieldToken("UiLabel_ArchiveExportedProductionOrders")]
        public bool ArchiveExportedProductionOrders
        {
            get
            {
                return _archiveExportedProductionOrders;
            }
            set
            {
                if (_archiveExportedProductionOrders == value) return;

                _archiveExportedProductionOrders = value;
                NotifyOfPropertyChange("ArchiveExportedProductionOrders");
            }
        }

        /// <summary>
        /// Stored under "DPVBU". Assigning the current value is a no-op and does not notify.
        /// </summary>
        [JsonProperty("DPVBU")]
        [FieldToken("UiLabel_DeleteParameterValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteParameterValuesBeforeUpdate
        {
            get
            {
                return _deleteParameterValuesBeforeUpdate;
            }
            set
            {
                if (_deleteParameterValuesBeforeUpdate == value) return;

                _deleteParameterValuesBeforeUpdate = value;
                NotifyOfPropertyChange("DeleteParameterValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// Site analysis variant of the delete-before-update flags, stored under "DSAVBU".
        /// </summary>
        [JsonProperty("DSAVBU")]
        [FieldToken("UiLabel_DeleteSiteAnalysisValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteSiteAnalysisValuesBeforeUpdate
        {
            get
            {
                return _deleteSiteAnalysisValuesBeforeUpdate;
            }
            set
            {
                if (_deleteSiteAnalysisValuesBeforeUpdate == value) return;

                _deleteSiteAnalysisValuesBeforeUpdate = value;
                NotifyOfPropertyChange("DeleteSiteAnalysisValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// Customer analysis variant, stored under "DCAVBU". The key must stay distinct from every
        /// other JsonProperty name in the class so that values do not collide on deserialization.
        /// </summary>
        [JsonProperty("DCAVBU")]
        [FieldToken("UiLabel_DeleteCustomerAnalysisValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteCustomerAnalysisValuesBeforeUpdate
        {
            get
            {
                return _deleteCustomerAnalysisValuesBeforeUpdate;
            }
            set
            {
                if (_deleteCustomerAnalysisValuesBeforeUpdate == value) return;

                _deleteCustomerAnalysisValuesBeforeUpdate = value;
                NotifyOfPropertyChange("DeleteCustomerAnalysisValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// Declaration values variant, stored under "DDVBU", with the same early return and a
        /// single notification.
        /// </summary>
        [JsonProperty("DDVBU")]
        [FieldToken("UiLabel_DeleteDeclarationValuesBeforeUpdate")]
        [DatabaseField]
        public bool DeleteDeclarationValuesBeforeUpdate
        {
            get
            {
                return _deleteDeclarationValuesBeforeUpdate;
            }
            set
            {
                if (_deleteDeclarationValuesBeforeUpdate == value) return;

                _deleteDeclarationValuesBeforeUpdate = value;
                NotifyOfPropertyChange("DeleteDeclarationValuesBeforeUpdate");
            }
        }

        /// <summary>
        /// This is the first of the folder ids. Each one pairs an int? stored under a short key
        /// with a ListFolder companion of a similar name, and the setter announces both.
        /// </summary>
        [JsonProperty("IIPF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_IngredientPriceListFolder")]
        public int? ImportIngredientPriceListFolderId
        {
            get
            {
                return _importIngredientPriceListFolderId;
            }
            set
            {
                if (_importIngredientPriceListFolderId == value) return;

                _importIngredientPriceListFolderId = value;
                // The companion name is raised before the id name. Both are needed, because
                // bindings may observe either the ListFolder or the raw id.
                NotifyOfPropertyChange("ImportIngredientPriceListFolder");
                NotifyOfPropertyChange("ImportIngredientPriceListFolderId");
            }
        }
        /// <summary>
        /// The folder is resolved from ImportIngredientPriceListFolderId on each access, so setting
        /// the id is the only way to change which folder this returns.
        /// </summary>
        [JsonIgnore]
        public ListFolder ImportIngredientPriceListFolder => GetListObject<ListFolder>(ImportIngredientPriceListFolderId, true);


        /// <summary>
        /// The key "IDelIngBase" breaks from the all-capitals style of the earlier keys. Keys are
        /// matched as written, so it must stay as it is for stored data to load.
        /// </summary>
        [JsonProperty("IDelIngBase")]
        [FieldToken("UiLabel_DeleteIngredientBasePricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientBasePricesBeforeUpdate
        {
            get
            {
                return _importDeleteIngredientBasePricesBeforeUpdate;
            }
            set
            {
                if (_importDeleteIngredientBasePricesBeforeUpdate == value) return;

                _importDeleteIngredientBasePricesBeforeUpdate = value;
                NotifyOfPropertyChange("ImportDeleteIngredientBasePricesBeforeUpdate");
            }
        }

        /// <summary>
        /// Site price counterpart of the base price flag, with its own key "IDelIngSite" and an
        /// independent value.
        /// </summary>
        [JsonProperty("IDelIngSite")]
        [FieldToken("UiLabel_DeleteIngredientSitePricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientSitePricesBeforeUpdate
        {
            get
            {
                return _importDeleteIngredientSitePricesBeforeUpdate;
            }
            set
            {
                if (_importDeleteIngredientSitePricesBeforeUpdate == value) return;

                _importDeleteIngredientSitePricesBeforeUpdate = value;
                NotifyOfPropertyChange("ImportDeleteIngredientSitePricesBeforeUpdate");
            }
        }

        /// <summary>
        /// Customer price counterpart, with key "IDelIngCust". The three ingredient price flags are
        /// stored and notified separately.
        /// </summary>
        [JsonProperty("IDelIngCust")]
        [FieldToken("UiLabel_DeleteIngredientCustomerPricesBeforeUpdate")]
        [DatabaseField]
        public bool ImportDeleteIngredientCustomerPricesBeforeUpdate
        {
            get
            {
                return _importDeleteIngredientCustomerPricesBeforeUpdate;
            }
            set
            {
                if (_importDeleteIngredientCustomerPricesBeforeUpdate == value) return;

                _importDeleteIngredientCustomerPricesBeforeUpdate = value;
                NotifyOfPropertyChange("ImportDeleteIngredientCustomerPricesBeforeUpdate");
            }
        }

        /// <summary>
        /// The label comes from the FieldToken key, the stored name from "IDelMinMax" and the
        /// binding name from the property, and the three are set independently. Only the property
        /// name appears in the notification.
        /// </summary>
        [JsonProperty("IDelMinMax")]
        [DatabaseField]
        [FieldToken("UiLabel_DeleteConsumptionConstraintsBeforeUpdate")]
        public bool ImportDeleteMinimumAndMaximumBeforeUpdate
        {
            get
            {
                return _importDeleteMinimumAndMaximumBeforeUpdate;
            }
            set
            {
                if (_importDeleteMinimumAndMaximumBeforeUpdate == value) return;

                _importDeleteMinimumAndMaximumBeforeUpdate = value;
                NotifyOfPropertyChange("ImportDeleteMinimumAndMaximumBeforeUpdate");
            }
        }

        /// <summary>
        /// This property has no FieldToken, unlike the other options here. It is still serialized
        /// under "SIPP" and marked as a database field.
        /// </summary>
        [JsonProperty("SIPP")]
        [DatabaseField]
        public bool ShowImportPreviewPage
        {
            get
            {
                return _showImportPreviewPage;
            }
            set
            {
                if (_showImportPreviewPage == value) return;

                _showImportPreviewPage = value;
                NotifyOfPropertyChange("ShowImportPreviewPage");
            }
        }

        /// <summary>
        /// Report definition folder id, stored under "IRDF". The same null handling and dual
        /// notification apply as for the other folder ids.
        /// </summary>
        [JsonProperty("IRDF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ReportDefinitionFolder")]
        public int? ImportReportDefinitionFolderId
        {
            get
            {
                return _importReportDefinitionFolderId;
            }
            set
            {
                if (_importReportDefinitionFolderId == value) return;

                _importReportDefinitionFolderId = value;
                NotifyOfPropertyChange("ImportReportDefinitionFolder");
                NotifyOfPropertyChange("ImportReportDefinitionFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportReportDefinitionFolder => GetListObject<ListFolder>(ImportReportDefinitionFolderId, true);


        /// <summary>
        /// Text library folder id, stored under "ITLF", with ImportTextLibraryFolder as its
        /// resolved companion.
        /// </summary>
        [JsonProperty("ITLF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_TextLibraryFolder")]
        public int? ImportTextLibraryFolderId
        {
            get
            {
                return _importTextLibraryFolderId;
            }
            set
            {
                if (_importTextLibraryFolderId == value) return;

                _importTextLibraryFolderId = value;
                NotifyOfPropertyChange("ImportTextLibraryFolder");
                NotifyOfPropertyChange("ImportTextLibraryFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportTextLibraryFolder => GetListObject<ListFolder>(ImportTextLibraryFolderId, true);


        /// <summary>
        /// Equation folder id, stored under "IEF". Reassigning the same id does not re-announce the
        /// companion folder.
        /// </summary>
        [JsonProperty("IEF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_EquationFolder")]
        public int? ImportEquationFolderId
        {
            get
            {
                return _importEquationFolderId;
            }
            set
            {
                if (_importEquationFolderId == value) return;

                _importEquationFolderId = value;
                NotifyOfPropertyChange("ImportEquationFolder");
                NotifyOfPropertyChange("ImportEquationFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportEquationFolder => GetListObject<ListFolder>(ImportEquationFolderId, true);


        /// <summary>
        /// Parameter folder id, stored under "IPF". The ImportUpdateParameter flag further down is
        /// a separate bool and does not read this id.
        /// </summary>
        [JsonProperty("IPF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ParameterFolder")]
        public int? ImportParameterFolderId
        {
            get
            {
                return _importParameterFolderId;
            }
            set
            {
                if (_importParameterFolderId == value) return;

                _importParameterFolderId = value;
                NotifyOfPropertyChange("ImportParameterFolder");
                NotifyOfPropertyChange("ImportParameterFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportParameterFolder => GetListObject<ListFolder>(ImportParameterFolderId, true);


        /// <summary>
        /// Nutrient folder id, stored under "INF". Its companion resolves with the same
        /// GetListObject call shape as the other folders.
        /// </summary>
        [JsonProperty("INF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_NutrientFolder")]
        public int? ImportNutrientFolderId
        {
            get
            {
                return _importNutrientFolderId;
            }
            set
            {
                if (_importNutrientFolderId == value) return;

                _importNutrientFolderId = value;
                NotifyOfPropertyChange("ImportNutrientFolder");
                NotifyOfPropertyChange("ImportNutrientFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNutrientFolder => GetListObject<ListFolder>(ImportNutrientFolderId, true);


        /// <summary>
        /// Coefficient folder id, stored under "ICF". Clearing it to null counts as a change when
        /// an id was set.
        /// </summary>
        [JsonProperty("ICF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_CoefficientFolder")]
        public int? ImportCoefficientFolderId
        {
            get
            {
                return _importCoefficientFolderId;
            }
            set
            {
                if (_importCoefficientFolderId == value) return;

                _importCoefficientFolderId = value;
                NotifyOfPropertyChange("ImportCoefficientFolder");
                NotifyOfPropertyChange("ImportCoefficientFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportCoefficientFolder => GetListObject<ListFolder>(ImportCoefficientFolderId, true);


        /// <summary>
        /// Lookup table folder id, stored under "ILTF", announced together with
        /// ImportLookupTableFolder.
        /// </summary>
        [JsonProperty("ILTF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_LookupTableFolder")]
        public int? ImportLookupTableFolderId
        {
            get
            {
                return _importLookupTableFolderId;
            }
            set
            {
                if (_importLookupTableFolderId == value) return;

                _importLookupTableFolderId = value;
                NotifyOfPropertyChange("ImportLookupTableFolder");
                NotifyOfPropertyChange("ImportLookupTableFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportLookupTableFolder => GetListObject<ListFolder>(ImportLookupTableFolderId, true);


        /// <summary>
        /// Unit system folder id, stored under "IUSF". It is the last id in the folder and
        /// update-flag group that also covers parameter, nutrient, coefficient and lookup table.
        /// </summary>
        [JsonProperty("IUSF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_UnitSystemFolder")]
        public int? ImportUnitSystemFolderId
        {
            get
            {
                return _importUnitSystemFolderId;
            }
            set
            {
                if (_importUnitSystemFolderId == value) return;

                _importUnitSystemFolderId = value;
                NotifyOfPropertyChange("ImportUnitSystemFolder");
                NotifyOfPropertyChange("ImportUnitSystemFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportUnitSystemFolder => GetListObject<ListFolder>(ImportUnitSystemFolderId, true);


        /// <summary>
        /// The update flags from here on mirror the folder ids above one to one by subject, but
        /// each is a separate bool with its own key.
        /// </summary>
        [JsonProperty("IUP")]
        [FieldToken("UiLabel_UpdateParameter")]
        [DatabaseField]
        public bool ImportUpdateParameter
        {
            get
            {
                return _importUpdateParameter;
            }
            set
            {
                if (_importUpdateParameter == value) return;

                _importUpdateParameter = value;
                NotifyOfPropertyChange("ImportUpdateParameter");
            }
        }

        /// <summary>
        /// Stored under "IUN". Its value is independent of ImportNutrientFolderId.
        /// </summary>
        [JsonProperty("IUN")]
        [FieldToken("UiLabel_UpdateNutrient")]
        [DatabaseField]
        public bool ImportUpdateNutrient
        {
            get
            {
                return _importUpdateNutrient;
            }
            set
            {
                if (_importUpdateNutrient == value) return;

                _importUpdateNutrient = value;
                NotifyOfPropertyChange("ImportUpdateNutrient");
            }
        }

        /// <summary>
        /// Stored under "IUC", using the same single-name notification as the other bool flags.
        /// </summary>
        [JsonProperty("IUC")]
        [FieldToken("UiLabel_UpdateCoefficient")]
        [DatabaseField]
        public bool ImportUpdateCoefficient
        {
            get
            {
                return _importUpdateCoefficient;
            }
            set
            {
                if (_importUpdateCoefficient == value) return;

                _importUpdateCoefficient = value;
                NotifyOfPropertyChange("ImportUpdateCoefficient");
            }
        }

        /// <summary>
        /// Stored under "IULT". Assigning an unchanged value returns before notifying.
        /// </summary>
        [JsonProperty("IULT")]
        [FieldToken("UiLabel_UpdateLookupTable")]
        [DatabaseField]
        public bool ImportUpdateLookupTable
        {
            get
            {
                return _importUpdateLookupTable;
            }
            set
            {
                if (_importUpdateLookupTable == value) return;

                _importUpdateLookupTable = value;
                NotifyOfPropertyChange("ImportUpdateLookupTable");
            }
        }

        /// <summary>
        /// Stored under "IUUS". This is the last of the per-subject update flags.
        /// </summary>
        [JsonProperty("IUUS")]
        [FieldToken("UiLabel_UpdateUnitSystem")]
        [DatabaseField]
        public bool ImportUpdateUnitSystem
        {
            get
            {
                return _importUpdateUnitSystem;
            }
            set
            {
                if (_importUpdateUnitSystem == value) return;

                _importUpdateUnitSystem = value;
                NotifyOfPropertyChange("ImportUpdateUnitSystem");
            }
        }

        /// <summary>
        /// This id shares the FieldToken "UiLabel_SampleFolder" with ImportIncompleteSampleFolderId
        /// below. The two are told apart only by the property names and the keys "INSF" and "IISF".
        /// </summary>
        [JsonProperty("INSF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_SampleFolder")]
        public int? ImportNewSampleFolderId
        {
            get
            {
                return _importNewSampleFolderId;
            }
            set
            {
                if (_importNewSampleFolderId == value) return;

                _importNewSampleFolderId = value;
                NotifyOfPropertyChange("ImportNewSampleFolder");
                NotifyOfPropertyChange("ImportNewSampleFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNewSampleFolder => GetListObject<ListFolder>(ImportNewSampleFolderId, true);


        /// <summary>
        /// Folder id for new ingredients, stored under "INIF", with ImportNewIngredientsFolder as
        /// its companion.
        /// </summary>
        [JsonProperty("INIF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewIngredients")]
        public int? ImportNewIngredientsFolderId
        {
            get
            {
                return _importNewIngredientsFolderId;
            }
            set
            {
                if (_importNewIngredientsFolderId == value) return;

                _importNewIngredientsFolderId = value;
                NotifyOfPropertyChange("ImportNewIngredientsFolder");
                NotifyOfPropertyChange("ImportNewIngredientsFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportNewIngredientsFolder => GetListObject<ListFolder>(ImportNewIngredientsFolderId, true);


        /// <summary>
        /// This id uses the same label token as ImportNewSampleFolderId but has its own storage key
        /// and notifications, so changing one never raises change events for the other.
        /// </summary>
        [JsonProperty("IISF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_SampleFolder")]
        public int? ImportIncompleteSampleFolderId
        {
            get
            {
                return _importIncompleteSampleFolderId;
            }
            set
            {
                if (_importIncompleteSampleFolderId == value) return;

                _importIncompleteSampleFolderId = value;
                NotifyOfPropertyChange("ImportIncompleteSampleFolder");
                NotifyOfPropertyChange("ImportIncompleteSampleFolderId");
            }
        }
        [JsonIgnore]
        public ListFolder ImportIncompleteSampleFolder => GetListObject<ListFolder>(ImportIncompleteSampleFolderId, true);


        /// <summary>
        /// Unlike the folder ids, this one refers to an ingredient. Its companion resolves to
        /// ListIngredient instead of ListFolder, using the same call shape.
        /// </summary>
        [JsonProperty("IIng")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_IngredientInFile")]
        public int? ImportIngredientId
        {
            get
            {
                return _importIngredientId;
            }
            set
            {
                if (_importIngredientId == value) return;

                _importIngredientId = value;
                NotifyOfPropertyChange("ImportIngredient");
                NotifyOfPropertyChange("ImportIngredientId");
            }
        }
        /// <summary>
        /// Like every companion here, it is excluded from JSON and recomputed from
        /// ImportIngredientId on each read.
        /// </summary>
        [JsonIgnore]
        public ListIngredient ImportIngredient => GetListObject<ListIngredient>(ImportIngredientId, true);

        /// <summary>
        /// Folder id for new lots, stored under "INLF". It follows the same id and companion
        /// pattern as the folders above.
        /// </summary>
        [JsonProperty("INLF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewLots")]
        public int? ImportNewLotFolderId
        {
            get
            {
                return _importNewLotFolderId;
            }
            set
            {
                if (_importNewLotFolderId == value) return;

                _importNewLotFolderId = value;
                NotifyOfPropertyChange("ImportNewLotFolder");
                NotifyOfPropertyChange("ImportNewLotFolderId");
            }
        }
        /// <summary>
        /// This is the last resolved companion in the class. The id setter above is the only place
        /// that announces it.
        /// </summary>
        [JsonIgnore]
        public ListFolder ImportNewLotFolder => GetListObject<ListFolder>(ImportNewLotFolderId, true);
    }
}
