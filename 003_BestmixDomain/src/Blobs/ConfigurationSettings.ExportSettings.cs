/*
 * Holds the import and export options of a ConfigurationSettings blob as properties that raise
 * change notifications, each backed by a field and serialized by Newtonsoft.Json under an explicit
 * short key. Every setter first compares the incoming value with the stored one and returns with
 * no side effect on a match. Otherwise it stores the value and raises notifications. Ids and
 * enum-like names are paired with read-only JsonIgnore properties that resolve the stored id
 * through GetListObject, or the stored name through a GetByName lookup, on every read. For that
 * reason a setter also notifies the resolved property, so that listeners re-read it. Of the
 * members declared here, only the raw ids, names, flags and the field list carry JsonProperty; the
 * resolved objects and ExportFieldBindings are excluded from JSON.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using BestmixImportExportAnalysisValues = Bestmix.Domain.NorrorelEnums.BestmixImportExportAnalysisValues;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        /// <summary>
        /// The JSON key RCIF is given explicitly, so renaming the C# property would not change
        /// serialized data. The nameof calls keep the notification text in step with any rename.
        /// This name has no resolved counterpart declared in this file, so the setter notifies only
        /// this property.
        /// </summary>
        [JsonProperty("RCIF")]
        [DatabaseField]
        [FieldToken("UiLabel_ConstraintsInFile")]
        [EnumNameField("BestmixRecipeConstraintsInFileType")]
        public string ImportRecipeConstraintsInFileTypeName
        {
            get => _importRecipeConstraintsInFileTypeName;
            set
            {
                // The comparison is ordinal and ignores case, so a value that differs from the
                // stored one only in letter case counts as unchanged. In that case the old casing
                // is kept and no notification is raised.
                if (string.Equals(_importRecipeConstraintsInFileTypeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    // Returning here skips NotifyOfPropertyChange, so assigning the current value
                    // again produces no event.
                    return;
                }

                _importRecipeConstraintsInFileTypeName = value;
                NotifyOfPropertyChange(nameof(ImportRecipeConstraintsInFileTypeName));
            }
        }

        /// <summary>
        /// The equality check on int? treats two nulls as equal and null against any number as
        /// different. So clearing a set id, or setting one that was null, both store the value and
        /// notify.
        /// </summary>
        [JsonProperty("INCF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewContracts")]
        public int? ImportNewContractsFolderId
        {
            get => _importNewContractsFolderId;
            set
            {
                if (_importNewContractsFolderId == value)
                {
                    return;
                }

                _importNewContractsFolderId = value;
                // ImportNewContractsFolder is computed from this id on each read. It is notified
                // first so that bound views re-resolve the folder, and the id's own notification
                // follows.
                NotifyOfPropertyChange(nameof(ImportNewContractsFolder));
                NotifyOfPropertyChange(nameof(ImportNewContractsFolderId));
            }
        }

        /// <summary>
        /// Nothing is cached here. Each access calls GetListObject with the id as it currently
        /// stands, so the result follows the id as soon as the setter has stored it.
        /// </summary>
        [JsonIgnore]
        public ListFolder ImportNewContractsFolder => GetListObject<ListFolder>(ImportNewContractsFolderId);

        /// <summary>
        /// This follows the same id-then-resolved pattern as the contracts folder: the setter
        /// notifies ImportNewAgreementContractTemplate, then the id.
        /// </summary>
        [JsonProperty("INACT")]
        [ProtectedField]
        [FieldToken("UiLabel_TemplateForNewAgreementContracts")]
        [DatabaseField]
        public int? ImportNewAgreementContractTemplateId
        {
            get => _importNewAgreementContractTemplateId;
            set
            {
                if (_importNewAgreementContractTemplateId == value)
                {
                    return;
                }

                _importNewAgreementContractTemplateId = value;
                NotifyOfPropertyChange(nameof(ImportNewAgreementContractTemplate));
                NotifyOfPropertyChange(nameof(ImportNewAgreementContractTemplateId));
            }
        }

        /// <summary>
        /// Both this property and ImportNewOptionContractTemplate resolve to ListContractTemplate.
        /// They differ only in which stored id they pass to GetListObject.
        /// </summary>
        [JsonIgnore]
        public ListContractTemplate ImportNewAgreementContractTemplate => GetListObject<ListContractTemplate>(ImportNewAgreementContractTemplateId);

        /// <summary>
        /// This is the option-contract counterpart of the agreement template id. It has its own key
        /// INOCT and its own backing field, so the two templates can be set independently.
        /// </summary>
        [JsonProperty("INOCT")]
        [ProtectedField]
        [FieldToken("UiLabel_TemplateForNewOptionContracts")]
        [DatabaseField]
        public int? ImportNewOptionContractTemplateId
        {
            get => _importNewOptionContractTemplateId;
            set
            {
                if (_importNewOptionContractTemplateId == value)
                {
                    return;
                }

                _importNewOptionContractTemplateId = value;
                NotifyOfPropertyChange(nameof(ImportNewOptionContractTemplate));
                NotifyOfPropertyChange(nameof(ImportNewOptionContractTemplateId));
            }
        }

        [JsonIgnore]
        public ListContractTemplate ImportNewOptionContractTemplate => GetListObject<ListContractTemplate>(ImportNewOptionContractTemplateId);

        /// <summary>
        /// The status id resolves to a ListStatus. Its setter notifies ImportStatus before
        /// ImportStatusId, in the same order as the other id properties.
        /// </summary>
        [JsonProperty("ISTAT")]
        [ProtectedField]
        [FieldToken("Field_Status")]
        [DatabaseField]
        public int? ImportStatusId
        {
            get => _importStatusId;
            set
            {
                if (_importStatusId == value)
                {
                    return;
                }

                _importStatusId = value;
                NotifyOfPropertyChange(nameof(ImportStatus));
                NotifyOfPropertyChange(nameof(ImportStatusId));
            }
        }

        [JsonIgnore]
        public ListStatus ImportStatus => GetListObject<ListStatus>(ImportStatusId);

        /// <summary>
        /// The layout is stored as text. ExportFileLayout turns it into a
        /// BestmixImportExportFileLayoutType through GetByName each time it is read, so the setter
        /// notifies the resolved property as well as the name.
        /// </summary>
        [JsonProperty("ELayout")]
        [DatabaseField]
        [EnumNameField("ExportFileLayout")]
        public string ExportFileLayoutName
        {
            get => _exportFileLayoutName;
            set
            {
                if (string.Equals(_exportFileLayoutName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportFileLayoutName = value;
                NotifyOfPropertyChange(nameof(ExportFileLayout));
                NotifyOfPropertyChange(nameof(ExportFileLayoutName));
            }
        }

        [JsonIgnore]
        public BestmixImportExportFileLayoutType ExportFileLayout => BestmixImportExportFileLayoutType.GetByName(ExportFileLayoutName);

        /// <summary>
        /// FileLayoutName is independent of ExportFileLayoutName. It resolves through
        /// BestmixFileLayoutType rather than the import/export layout type, and changing one name
        /// neither alters nor notifies the other.
        /// </summary>
        [JsonProperty("FL")]
        [DatabaseField]
        [EnumNameField("FileLayout")]
        public string FileLayoutName
        {
            get => _fileLayoutName;
            set
            {
                if (string.Equals(_fileLayoutName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _fileLayoutName = value;
                NotifyOfPropertyChange(nameof(FileLayout));
                NotifyOfPropertyChange(nameof(FileLayoutName));
            }
        }

        [JsonIgnore]
        public BestmixFileLayoutType FileLayout => BestmixFileLayoutType.GetByName(FileLayoutName);

        /// <summary>
        /// This is plain text with no resolved counterpart, so only ExportFile itself is notified.
        /// Because of the case-insensitive check, a path that differs from the stored one only in
        /// letter case is treated as unchanged.
        /// </summary>
        [JsonProperty("EFile")]
        [FieldToken("UiLabel_ExportFile")]
        [DatabaseField]
        public string ExportFile
        {
            get => _exportFile;
            set
            {
                if (string.Equals(_exportFile, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportFile = value;
                NotifyOfPropertyChange(nameof(ExportFile));
            }
        }

        /// <summary>
        /// Boolean flags such as this one compare by value and notify only themselves, since no
        /// computed property depends on them in this file.
        /// </summary>
        [DatabaseField]
        [JsonProperty("SRP")]
        public bool ShowReportPreview
        {
            get => _showReportPreview;
            set
            {
                if (_showReportPreview == value) 
                {
                    return;
                }

                _showReportPreview = value;
                NotifyOfPropertyChange(nameof(ShowReportPreview));
            }
        }

        /// <summary>
        /// The endpoint code is compared ignoring case, like the other text properties. A code
        /// written in different casing therefore neither replaces the stored one nor notifies.
        /// </summary>
        [JsonProperty("ECode")]
        [DatabaseField]
        public string EndpointCode
        {
            get => _endpointCode;
            set
            {
                if (string.Equals(_endpointCode, value, StringComparison.OrdinalIgnoreCase)) 
                {
                    return;
                }

                _endpointCode = value;
                NotifyOfPropertyChange(nameof(EndpointCode));
            }
        }

        /// <summary>
        /// The name is stored under the key EMos and resolved into a
        /// BestmixFormulaOptimizationStatus by ExportMimimumOptimizationStatus. The setter
        /// therefore notifies the resolved property first and the name second.
        /// </summary>
        [JsonProperty("EMos")]
        [DatabaseField]
        [FieldToken("UiLabel_ExportMinimalOptimizationStatus")]
        [EnumNameField("ExportMimimumOptimizationStatus")]
        public string ExportMimimumOptimizationStatusName
        {
            get => _exportMimimumOptimizationStatusName;
            set
            {
                if (string.Equals(_exportMimimumOptimizationStatusName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportMimimumOptimizationStatusName = value;
                NotifyOfPropertyChange(nameof(ExportMimimumOptimizationStatus));
                NotifyOfPropertyChange(nameof(ExportMimimumOptimizationStatusName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus ExportMimimumOptimizationStatus => BestmixFormulaOptimizationStatus.GetByName(ExportMimimumOptimizationStatusName);

        /// <summary>
        /// The nutrient, allergen and claim selection-table ids follow the same pattern. Each has
        /// its own key and its own resolved list type, and each setter notifies the resolved table
        /// before the id.
        /// </summary>
        [JsonProperty("ENst")]
        [ProtectedField]
        [FieldToken("Field_NutrientSelectionTable")]
        [DatabaseField]
        public int? ExportNutrientSelectionTableId
        {
            get => _exportNutrientSelectionTableId;
            set
            {
                if (_exportNutrientSelectionTableId == value)
                {
                    return;
                }

                _exportNutrientSelectionTableId = value;
                NotifyOfPropertyChange(nameof(ExportNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(ExportNutrientSelectionTableId));
            }
        }

        /// <summary>
        /// The table is looked up again on each read, so a changed id is reflected without any
        /// cache being cleared.
        /// </summary>
        [JsonIgnore]
        public ListNutrientSelectionTable ExportNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(ExportNutrientSelectionTableId);

        [JsonProperty("ALst")]
        [ProtectedField]
        [FieldToken("Field_AllergenSelectionTable")]
        [DatabaseField]
        public int? ExportAllergenSelectionTableId
        {
            get => _exportAllergenSelectionTableId;
            set
            {
                if (_exportAllergenSelectionTableId == value)
                {
                    return;
                }

                _exportAllergenSelectionTableId = value;
                NotifyOfPropertyChange(nameof(ExportAllergenSelectionTable));
                NotifyOfPropertyChange(nameof(ExportAllergenSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListAllergenSelectionTable ExportAllergenSelectionTable => GetListObject<ListAllergenSelectionTable>(ExportAllergenSelectionTableId);

        [JsonProperty("ECst")]
        [ProtectedField]
        [FieldToken("Field_ClaimSelectionTable")]
        [DatabaseField]
        public int? ExportClaimSelectionTableId
        {
            get => _exportClaimSelectionTableId;
            set
            {
                if (_exportClaimSelectionTableId == value)
                {
                    return;
                }

                _exportClaimSelectionTableId = value;
                NotifyOfPropertyChange(nameof(ExportClaimSelectionTable));
                NotifyOfPropertyChange(nameof(ExportClaimSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListClaimSelectionTable ExportClaimSelectionTable => GetListObject<ListClaimSelectionTable>(ExportClaimSelectionTableId);

        /// <summary>
        /// SendSubProducts, ExportRoundedBatch and ConsolidateOnArticle are separate flags. No
        /// setter here reads or changes another flag.
        /// </summary>
        [JsonProperty("SSP")]
        [DatabaseField]
        public bool SendSubProducts
        {
            get => _sendSubProducts;
            set
            {
                if (_sendSubProducts == value)
                {
                    return;
                }

                _sendSubProducts = value;
                NotifyOfPropertyChange(nameof(SendSubProducts));
            }
        }

        [JsonProperty("ERB")]
        [DatabaseField]
        public bool ExportRoundedBatch
        {
            get => _exportRoundedBatch;
            set
            {
                if (_exportRoundedBatch == value)
                {
                    return;
                }

                _exportRoundedBatch = value;
                NotifyOfPropertyChange(nameof(ExportRoundedBatch));
            }
        }

        [JsonProperty("COA")]
        [DatabaseField]
        public bool ConsolidateOnArticle
        {
            get => _consolidateOnArticle;
            set
            {
                if (_consolidateOnArticle == value)
                {
                    return;
                }

                _consolidateOnArticle = value;
                NotifyOfPropertyChange(nameof(ConsolidateOnArticle));
            }
        }

        /// <summary>
        /// ExportPrices and ExportProductMasters carry FieldToken labels, unlike the three flags
        /// above. Otherwise they behave the same way: compare by value, store, and notify only
        /// themselves.
        /// </summary>
        [JsonProperty("EP")]
        [FieldToken("UiLabel_ExportPrices")]
        [DatabaseField]
        public bool ExportPrices
        {
            get => _exportPrices;
            set
            {
                if (_exportPrices == value)
                {
                    return;
                }

                _exportPrices = value;
                NotifyOfPropertyChange(nameof(ExportPrices));
            }
        }

        [JsonProperty("EPM")]
        [FieldToken("UiLabel_ExportProductMasters")]
        [DatabaseField]
        public bool ExportProductMasters
        {
            get => _exportProductMasters;
            set
            {
                if (_exportProductMasters == value)
                {
                    return;
                }

                _exportProductMasters = value;
                NotifyOfPropertyChange(nameof(ExportProductMasters));
            }
        }

        /// <summary>
        /// Each of the two sorting levels keeps a method name and a direction flag. The name
        /// setters also notify the resolved ExportLevel1SortingMethod or ExportLevel2SortingMethod,
        /// while the direction flags notify only themselves.
        /// </summary>
        [JsonProperty("EL1Sort")]
        [DatabaseField]
        [EnumNameField("ExportLevel1SortingMethod")]
        public string ExportLevel1SortingMethodName
        {
            get => _exportLevel1SortingMethodName;
            set
            {
                if (string.Equals(_exportLevel1SortingMethodName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportLevel1SortingMethodName = value;
                NotifyOfPropertyChange(nameof(ExportLevel1SortingMethod));
                NotifyOfPropertyChange(nameof(ExportLevel1SortingMethodName));
            }
        }

        [JsonProperty("EL2Sort")]
        [DatabaseField]
        [EnumNameField("ExportLevel2SortingMethod")]
        public string ExportLevel2SortingMethodName
        {
            get => _exportLevel2SortingMethodName;
            set
            {
                if (string.Equals(_exportLevel2SortingMethodName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportLevel2SortingMethodName = value;
                NotifyOfPropertyChange(nameof(ExportLevel2SortingMethod));
                NotifyOfPropertyChange(nameof(ExportLevel2SortingMethodName));
            }
        }

        /// <summary>
        /// The direction flag for level 1 is stored apart from the level-1 method name. Changing
        /// the method leaves the direction as it was, and the reverse is also true.
        /// </summary>
        [JsonProperty("EL1SortAsc")]
        [DatabaseField]
        public bool ExportIsLevel1SortingAscending
        {
            get => _exportIsLevel1SortingAscending;
            set
            {
                if (_exportIsLevel1SortingAscending == value)
                {
                    return;
                }

                _exportIsLevel1SortingAscending = value;
                NotifyOfPropertyChange(nameof(ExportIsLevel1SortingAscending));
            }
        }

        [JsonProperty("EL2SortAsc")]
        [DatabaseField]
        public bool ExportIsLevel2SortingAscending
        {
            get => _exportIsLevel2SortingAscending;
            set
            {
                if (_exportIsLevel2SortingAscending == value)
                {
                    return;
                }

                _exportIsLevel2SortingAscending = value;
                NotifyOfPropertyChange(nameof(ExportIsLevel2SortingAscending));
            }
        }

        /// <summary>
        /// Both levels resolve through the same BestmixProjectExportSortingMethod.GetByName, and no
        /// setter here compares the two names, so both levels may hold the same method.
        /// </summary>
        [JsonIgnore]
        public BestmixProjectExportSortingMethod ExportLevel1SortingMethod => BestmixProjectExportSortingMethod.GetByName(ExportLevel1SortingMethodName);

        [JsonIgnore]
        public BestmixProjectExportSortingMethod ExportLevel2SortingMethod => BestmixProjectExportSortingMethod.GetByName(ExportLevel2SortingMethodName);


        /// <summary>
        /// The folder path is plain text with a case-insensitive change check. Only ExportFolder is
        /// notified.
        /// </summary>
        [JsonProperty("ExFo")]
        [DatabaseField]
        public string ExportFolder
        {
            get => _exportFolder;
            set
            {
                if (string.Equals(_exportFolder, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportFolder = value;
                NotifyOfPropertyChange(nameof(ExportFolder));
            }
        }

        /// <summary>
        /// This property has the same name as its type. C# resolves
        /// BestmixTranslationType.GetByName to the type's static method, not to this property. The
        /// value is derived from ExportItem, and the ExportItem setter raises this property's
        /// notification.
        /// </summary>
        [JsonIgnore]
        public BestmixTranslationType BestmixTranslationType => BestmixTranslationType.GetByName(ExportItem);

        /// <summary>
        /// Setting ExportItem changes what BestmixTranslationType returns, so the setter notifies
        /// that property before its own name.
        /// </summary>
        [JsonProperty("ExIt")]
        [DatabaseField]
        [EnumNameField("BestmixTranslationType")]
        public string ExportItem
        {
            get => _exportItem;
            set
            {
                if (string.Equals(_exportItem, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _exportItem = value;
                NotifyOfPropertyChange(nameof(BestmixTranslationType));
                NotifyOfPropertyChange(nameof(ExportItem));
            }
        }

        /// <summary>
        /// Equals here is object.Equals on the two list references. Assigning a different List
        /// instance with identical contents still stores it and notifies. Adding to or removing
        /// from the current list in place raises no notification, because the setter is never
        /// called.
        /// </summary>
        [JsonProperty("ExFi")]
        [DatabaseField]
        public List<string> ExportFields
        {
            get => _exportFields;
            set
            {
                // Equals(null, null) is true, so assigning null when the list is already null does
                // nothing.
                if (Equals(_exportFields, value))
                {
                    return;
                }

                _exportFields = value;
                NotifyOfPropertyChange(nameof(ExportFields));
            }
        }

        /// <summary>
        /// Marked JsonIgnore and carrying no DatabaseField attribute, unlike ExportFields, so
        /// Newtonsoft.Json leaves it out. Its change check is also by reference, so a new
        /// dictionary with the same entries still notifies.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, bool> ExportFieldBindings
        {
            get => _exportFieldBindings;
            set
            {
                if (Equals(_exportFieldBindings, value))
                {
                    return;
                }
                _exportFieldBindings = value;
                NotifyOfPropertyChange(nameof(ExportFieldBindings));
            }
        }

        /// <summary>
        /// The site and customer analysis-value flags and the site-price flag are set apart from
        /// the analysis-value name selections below. Setting a flag does not touch
        /// SiteAnalysisValuesName or CustomerAnalysisValuesName.
        /// </summary>
        [JsonProperty("ExSiteAnaVal")]
        [DatabaseField]
        public bool ExportSiteAnalysisValues
        {
            get => _exportSiteAnalysisValues;
            set
            {
                if (_exportSiteAnalysisValues == value)
                {
                    return;
                }

                _exportSiteAnalysisValues = value;
                NotifyOfPropertyChange(nameof(ExportSiteAnalysisValues));
            }
        }

        [JsonProperty("ExSitePrice")]
        [DatabaseField]
        public bool ExportSitePrices
        {
            get => _exportSitePrices;
            set
            {
                if (_exportSitePrices == value)
                {
                    return;
                }

                _exportSitePrices = value;
                NotifyOfPropertyChange(nameof(ExportSitePrices));
            }
        }

        [JsonProperty("ExCustAnaVal")]
        [DatabaseField]
        public bool ExportCustomerAnalysisValues
        {
            get => _exportCustomerAnalysisValues;
            set
            {
                if (_exportCustomerAnalysisValues == value)
                {
                    return;
                }

                _exportCustomerAnalysisValues = value;
                NotifyOfPropertyChange(nameof(ExportCustomerAnalysisValues));
            }
        }

        /// <summary>
        /// The site and customer selections share the same FieldToken and EnumNameField values.
        /// They keep separate backing fields and JSON keys (SiteAnaVal and CustAnaVal), so each can
        /// hold a different value.
        /// </summary>
        [JsonProperty("SiteAnaVal")]
        [DatabaseField]
        [FieldToken("Field_AnalysisValues")]
        [EnumNameField("BestmixImportExportAnalysisValues")]
        public string SiteAnalysisValuesName
        {
            get => _siteAnalysisValueName;
            set
            {
                if (string.Equals(_siteAnalysisValueName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _siteAnalysisValueName = value;
                NotifyOfPropertyChange(nameof(SiteAnalysisValues));
                NotifyOfPropertyChange(nameof(SiteAnalysisValuesName));
            }
        }

        /// <summary>
        /// BestmixImportExportAnalysisValues here refers to the using alias at the top of the file.
        /// A using alias takes precedence over same-named types brought in by the namespace using
        /// directives, so the lookup always uses the Bestmix.Domain.NorrorelEnums type.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportAnalysisValues SiteAnalysisValues => BestmixImportExportAnalysisValues.GetByName(SiteAnalysisValuesName);

        [JsonProperty("CustAnaVal")]
        [DatabaseField]
        [FieldToken("Field_AnalysisValues")]
        [EnumNameField("BestmixImportExportAnalysisValues")]
        public string CustomerAnalysisValuesName
        {
            get => _customerAnalysisValueName;
            set
            {
                if (string.Equals(_customerAnalysisValueName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _customerAnalysisValueName = value;
                NotifyOfPropertyChange(nameof(CustomerAnalysisValues));
                NotifyOfPropertyChange(nameof(CustomerAnalysisValuesName));
            }
        }

        /// <summary>
        /// This uses the same lookup as SiteAnalysisValues but reads CustomerAnalysisValuesName, so
        /// the two resolved values follow their own stored names.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportAnalysisValues CustomerAnalysisValues => BestmixImportExportAnalysisValues.GetByName(CustomerAnalysisValuesName);

        /// <summary>
        /// The currency id resolves to a ListUnit, the same list type used by the price and
        /// consumption weight units below. The three ids differ only in which of them is stored and
        /// passed to GetListObject.
        /// </summary>
        [JsonProperty("ExCur")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_CurrencyInFile")]
        public int? ExportCurrencyId
        {
            get => _exportCurrencyId;
            set
            {
                if (_exportCurrencyId == value)
                {
                    return;
                }

                _exportCurrencyId = value;
                NotifyOfPropertyChange(nameof(ExportCurrency));
                NotifyOfPropertyChange(nameof(ExportCurrencyId));
            }
        }

        [JsonIgnore]
        public ListUnit ExportCurrency => GetListObject<ListUnit>(ExportCurrencyId);

        /// <summary>
        /// The price weight unit follows the same pattern: the setter notifies
        /// ExportPriceWeightUnit and then the id.
        /// </summary>
        [JsonProperty("ExPWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_PriceWeightUnitInFile")]
        public int? ExportPriceWeightUnitId
        {
            get => _exportPriceWeightUnitId;
            set
            {
                if (_exportPriceWeightUnitId == value)
                {
                    return;
                }

                _exportPriceWeightUnitId = value;
                NotifyOfPropertyChange(nameof(ExportPriceWeightUnit));
                NotifyOfPropertyChange(nameof(ExportPriceWeightUnitId));
            }
        }

        [JsonIgnore]
        public ListUnit ExportPriceWeightUnit => GetListObject<ListUnit>(ExportPriceWeightUnitId);

        /// <summary>
        /// This property is declared before the id it reads. Member order has no effect in C#, and
        /// the lookup runs on each read like the other unit properties.
        /// </summary>
        [JsonIgnore]
        public ListUnit ExportConsumptionWeightUnit => GetListObject<ListUnit>(ExportConsumptionWeightUnitId);

        /// <summary>
        /// The setter for the consumption weight unit notifies the resolved
        /// ExportConsumptionWeightUnit before the id, matching the other unit ids.
        /// </summary>
        [JsonProperty("ECWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ConsumptionWeightUnitInFile")]
        public int? ExportConsumptionWeightUnitId
        {
            get => _exportConsumptionWeightUnitId;
            set
            {
                if (_exportConsumptionWeightUnitId == value)
                {
                    return;
                }

                _exportConsumptionWeightUnitId = value;
                NotifyOfPropertyChange(nameof(ExportConsumptionWeightUnit));
                NotifyOfPropertyChange(nameof(ExportConsumptionWeightUnitId));
            }
        }

        /// <summary>
        /// This flag is independent of ExportNutrientSelectionTableId. Its setter neither clears
        /// nor notifies the selection-table id.
        /// </summary>
        [JsonProperty("EXN")]
        [DatabaseField]
        public bool ExportNutrients
        {
            get => _exportNutrients;
            set
            {
                if (_exportNutrients == value)
                {
                    return;
                }

                _exportNutrients = value;
                NotifyOfPropertyChange(nameof(ExportNutrients));
            }
        }
    }
}
