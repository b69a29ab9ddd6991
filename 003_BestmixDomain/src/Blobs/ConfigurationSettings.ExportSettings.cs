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
        /// The short JSON key is the name stored in serialized settings. Renaming it means values
        /// saved under the old key are no longer read back into this property.
        /// </summary>
        [JsonProperty("RCIF")]
        [DatabaseField]
        [FieldToken("UiLabel_ConstraintsInFile")]
        [EnumNameField("BestmixRecipeConstraintsInFileType")]
        public string ImportRecipeConstraintsInFileTypeName
        {
            get => rrp;
            set
            {
                // The comparison ignores case, so a value that differs only in casing is dropped.
                // The old spelling stays stored and no change is raised. This holds for every
                // string setter here.
                if (string.Equals(rrp, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rrp = value;
                // No derived property reads this name, so only this property is notified.
                NotifyOfPropertyChange(nameof(ImportRecipeConstraintsInFileTypeName));
            }
        }

        /// <summary>
        /// Each Id is the stored, serialized value. The matching object property is marked
        /// JsonIgnore and is resolved again from the Id on every read.
        /// </summary>
        [JsonProperty("INCF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_FolderForNewContracts")]
        public int? ImportNewContractsFolderId
        {
            get => rrq;
            set
            {
                // Comparing int? treats null == null as equal. Going from null to 0 or from 0 to
                // null counts as a change and raises notifications.
                if (rrq == value)
                {
                    return;
                }

                rrq = value;
                // The derived ImportNewContractsFolder has no setter and raises no event of its
                // own. It is notified here so bound views re-read it when the Id changes.
                NotifyOfPropertyChange(nameof(ImportNewContractsFolder));
                NotifyOfPropertyChange(nameof(ImportNewContractsFolderId));
            }
        }

        /// <summary>
        /// This is resolved on every read and returns whatever GetListObject gives for the current
        /// Id, including when the Id is null.
        /// </summary>
        [JsonIgnore]
        public ListFolder ImportNewContractsFolder => GetListObject<ListFolder>(ImportNewContractsFolderId);

        [JsonProperty("INACT")]
        [ProtectedField]
        [FieldToken("UiLabel_TemplateForNewAgreementContracts")]
        [DatabaseField]
        public int? ImportNewAgreementContractTemplateId
        {
            get => rrr;
            set
            {
                if (rrr == value)
                {
                    return;
                }

                rrr = value;
                // The derived template is notified before its Id, the same order used by every Id
                // setter in this class.
                NotifyOfPropertyChange(nameof(ImportNewAgreementContractTemplate));
                NotifyOfPropertyChange(nameof(ImportNewAgreementContractTemplateId));
            }
        }

        [JsonIgnore]
        public ListContractTemplate ImportNewAgreementContractTemplate => GetListObject<ListContractTemplate>(ImportNewAgreementContractTemplateId);

        [JsonProperty("INOCT")]
        [ProtectedField]
        [FieldToken("UiLabel_TemplateForNewOptionContracts")]
        [DatabaseField]
        public int? ImportNewOptionContractTemplateId
        {
            get => rrs;
            set
            {
                if (rrs == value)
                {
                    return;
                }

                rrs = value;
                NotifyOfPropertyChange(nameof(ImportNewOptionContractTemplate));
                NotifyOfPropertyChange(nameof(ImportNewOptionContractTemplateId));
            }
        }

        [JsonIgnore]
        public ListContractTemplate ImportNewOptionContractTemplate => GetListObject<ListContractTemplate>(ImportNewOptionContractTemplateId);

        /// <summary>
        /// The FieldToken is shared with other status fields in the application. The JSON key ISTAT
        /// is what ties this value to this setting.
        /// </summary>
        [JsonProperty("ISTAT")]
        [ProtectedField]
        [FieldToken("Field_Status")]
        [DatabaseField]
        public int? ImportStatusId
        {
            get => rrt;
            set
            {
                if (rrt == value)
                {
                    return;
                }

                rrt = value;
                NotifyOfPropertyChange(nameof(ImportStatus));
                NotifyOfPropertyChange(nameof(ImportStatusId));
            }
        }

        [JsonIgnore]
        public ListStatus ImportStatus => GetListObject<ListStatus>(ImportStatusId);

        [JsonProperty("ELayout")]
        [DatabaseField]
        [EnumNameField("ExportFileLayout")]
        public string ExportFileLayoutName
        {
            get => rru;
            set
            {
                if (string.Equals(rru, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rru = value;
                // ExportFileLayout is computed from this name by GetByName. Without this call,
                // views bound to the enum value would keep showing the old layout.
                NotifyOfPropertyChange(nameof(ExportFileLayout));
                NotifyOfPropertyChange(nameof(ExportFileLayoutName));
            }
        }

        /// <summary>
        /// This resolves through BestmixImportExportFileLayoutType, while FileLayout below resolves
        /// through BestmixFileLayoutType. The two names are stored separately and map to different
        /// types.
        /// </summary>
        [JsonIgnore]
        public BestmixImportExportFileLayoutType ExportFileLayout => BestmixImportExportFileLayoutType.GetByName(ExportFileLayoutName);

        [JsonProperty("FL")]
        [DatabaseField]
        [EnumNameField("FileLayout")]
        public string FileLayoutName
        {
            get => rrv;
            set
            {
                if (string.Equals(rrv, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rrv = value;
                NotifyOfPropertyChange(nameof(FileLayout));
                NotifyOfPropertyChange(nameof(FileLayoutName));
            }
        }

        [JsonIgnore]
        public BestmixFileLayoutType FileLayout => BestmixFileLayoutType.GetByName(FileLayoutName);

        [JsonProperty("EFile")]
        [FieldToken("UiLabel_ExportFile")]
        [DatabaseField]
        public string ExportFile
        {
            get => rrw;
            set
            {
                // Paths are compared without regard to case, so changing only the casing of the
                // file name is not stored.
                if (string.Equals(rrw, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rrw = value;
                NotifyOfPropertyChange(nameof(ExportFile));
            }
        }

        [DatabaseField]
        [JsonProperty("SRP")]
        public bool ShowReportPreview
        {
            get => rrx;
            set
            {
                if (rrx == value) 
                {
                    return;
                }

                rrx = value;
                NotifyOfPropertyChange(nameof(ShowReportPreview));
            }
        }

        [JsonProperty("ECode")]
        [DatabaseField]
        public string EndpointCode
        {
            get => rry;
            set
            {
                // EndpointCode follows the same rule: a value that differs only in case from the
                // current one is ignored.
                if (string.Equals(rry, value, StringComparison.OrdinalIgnoreCase)) 
                {
                    return;
                }

                rry = value;
                NotifyOfPropertyChange(nameof(EndpointCode));
            }
        }

        [JsonProperty("EMos")]
        [DatabaseField]
        [FieldToken("UiLabel_ExportMinimalOptimizationStatus")]
        [EnumNameField("ExportMimimumOptimizationStatus")]
        public string ExportMimimumOptimizationStatusName
        {
            get => rrz;
            set
            {
                if (string.Equals(rrz, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rrz = value;
                // The misspelled "Mimimum" also appears in the JSON-facing names and the
                // EnumNameField. Keep it as is unless stored data is migrated too.
                NotifyOfPropertyChange(nameof(ExportMimimumOptimizationStatus));
                NotifyOfPropertyChange(nameof(ExportMimimumOptimizationStatusName));
            }
        }

        /// <summary>
        /// This is recomputed from the stored name on each read. It always matches the name because
        /// the setter raises both notifications.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaOptimizationStatus ExportMimimumOptimizationStatus => BestmixFormulaOptimizationStatus.GetByName(ExportMimimumOptimizationStatusName);

        [JsonProperty("ENst")]
        [ProtectedField]
        [FieldToken("Field_NutrientSelectionTable")]
        [DatabaseField]
        public int? ExportNutrientSelectionTableId
        {
            get => rsa;
            set
            {
                if (rsa == value)
                {
                    return;
                }

                rsa = value;
                // The selection table objects are resolved from their Ids. Only the Ids are
                // persisted, under the keys ENst, ALst and ECst.
                NotifyOfPropertyChange(nameof(ExportNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(ExportNutrientSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListNutrientSelectionTable ExportNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(ExportNutrientSelectionTableId);

        [JsonProperty("ALst")]
        [ProtectedField]
        [FieldToken("Field_AllergenSelectionTable")]
        [DatabaseField]
        public int? ExportAllergenSelectionTableId
        {
            get => rsb;
            set
            {
                if (rsb == value)
                {
                    return;
                }

                rsb = value;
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
            get => rsc;
            set
            {
                if (rsc == value)
                {
                    return;
                }

                rsc = value;
                NotifyOfPropertyChange(nameof(ExportClaimSelectionTable));
                NotifyOfPropertyChange(nameof(ExportClaimSelectionTableId));
            }
        }

        [JsonIgnore]
        public ListClaimSelectionTable ExportClaimSelectionTable => GetListObject<ListClaimSelectionTable>(ExportClaimSelectionTableId);

        [JsonProperty("SSP")]
        [DatabaseField]
        public bool SendSubProducts
        {
            get => rsd;
            set
            {
                if (rsd == value)
                {
                    return;
                }

                rsd = value;
                NotifyOfPropertyChange(nameof(SendSubProducts));
            }
        }

        [JsonProperty("ERB")]
        [DatabaseField]
        public bool ExportRoundedBatch
        {
            get => rse;
            set
            {
                if (rse == value)
                {
                    return;
                }

                rse = value;
                NotifyOfPropertyChange(nameof(ExportRoundedBatch));
            }
        }

        [JsonProperty("COA")]
        [DatabaseField]
        public bool ConsolidateOnArticle
        {
            get => rsf;
            set
            {
                if (rsf == value)
                {
                    return;
                }

                rsf = value;
                NotifyOfPropertyChange(nameof(ConsolidateOnArticle));
            }
        }

        [JsonProperty("EP")]
        [FieldToken("UiLabel_ExportPrices")]
        [DatabaseField]
        public bool ExportPrices
        {
            get => rsg;
            set
            {
                if (rsg == value)
                {
                    return;
                }

                rsg = value;
                NotifyOfPropertyChange(nameof(ExportPrices));
            }
        }

        [JsonProperty("EPM")]
        [FieldToken("UiLabel_ExportProductMasters")]
        [DatabaseField]
        public bool ExportProductMasters
        {
            get => rsh;
            set
            {
                if (rsh == value)
                {
                    return;
                }

                rsh = value;
                NotifyOfPropertyChange(nameof(ExportProductMasters));
            }
        }

        [JsonProperty("EL1Sort")]
        [DatabaseField]
        [EnumNameField("ExportLevel1SortingMethod")]
        public string ExportLevel1SortingMethodName
        {
            get => rsi;
            set
            {
                if (string.Equals(rsi, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rsi = value;
                // The enum ExportLevel1SortingMethod is declared further down but depends only on
                // this name. Both are notified so sort selectors refresh together.
                NotifyOfPropertyChange(nameof(ExportLevel1SortingMethod));
                NotifyOfPropertyChange(nameof(ExportLevel1SortingMethodName));
            }
        }

        [JsonProperty("EL2Sort")]
        [DatabaseField]
        [EnumNameField("ExportLevel2SortingMethod")]
        public string ExportLevel2SortingMethodName
        {
            get => rsj;
            set
            {
                if (string.Equals(rsj, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rsj = value;
                NotifyOfPropertyChange(nameof(ExportLevel2SortingMethod));
                NotifyOfPropertyChange(nameof(ExportLevel2SortingMethodName));
            }
        }

        /// <summary>
        /// The sort direction is a separate bool and is not tied to the method name. Changing the
        /// method leaves the direction unchanged.
        /// </summary>
        [JsonProperty("EL1SortAsc")]
        [DatabaseField]
        public bool ExportIsLevel1SortingAscending
        {
            get => rsk;
            set
            {
                if (rsk == value)
                {
                    return;
                }

                rsk = value;
                NotifyOfPropertyChange(nameof(ExportIsLevel1SortingAscending));
            }
        }

        [JsonProperty("EL2SortAsc")]
        [DatabaseField]
        public bool ExportIsLevel2SortingAscending
        {
            get => rsl;
            set
            {
                if (rsl == value)
                {
                    return;
                }

                rsl = value;
                NotifyOfPropertyChange(nameof(ExportIsLevel2SortingAscending));
            }
        }

        /// <summary>
        /// Sorting methods are resolved by name on each read. The level 1 and level 2 sorting
        /// methods are independent and may hold the same method.
        /// </summary>
        [JsonIgnore]
        public BestmixProjectExportSortingMethod ExportLevel1SortingMethod => BestmixProjectExportSortingMethod.GetByName(ExportLevel1SortingMethodName);

        [JsonIgnore]
        public BestmixProjectExportSortingMethod ExportLevel2SortingMethod => BestmixProjectExportSortingMethod.GetByName(ExportLevel2SortingMethodName);


        [JsonProperty("ExFo")]
        [DatabaseField]
        public string ExportFolder
        {
            get => rsm;
            set
            {
                if (string.Equals(rsm, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rsm = value;
                NotifyOfPropertyChange(nameof(ExportFolder));
            }
        }

        /// <summary>
        /// This is computed from ExportItem, not from a field of its own. The ExportItem setter
        /// notifies it.
        /// </summary>
        [JsonIgnore]
        public BestmixTranslationType BestmixTranslationType => BestmixTranslationType.GetByName(ExportItem);

        [JsonProperty("ExIt")]
        [DatabaseField]
        [EnumNameField("BestmixTranslationType")]
        public string ExportItem
        {
            get => rsn;
            set
            {
                if (string.Equals(rsn, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                rsn = value;
                // The derived translation type is notified first, then its source string.
                NotifyOfPropertyChange(nameof(BestmixTranslationType));
                NotifyOfPropertyChange(nameof(ExportItem));
            }
        }

        [JsonProperty("ExFi")]
        [DatabaseField]
        public List<string> ExportFields
        {
            get => rso;
            set
            {
                // For a List, Equals compares references. Adding or removing items in place raises
                // no change. Assigning a new list raises a change even when its contents are the
                // same.
                if (Equals(rso, value))
                {
                    return;
                }

                rso = value;
                NotifyOfPropertyChange(nameof(ExportFields));
            }
        }

        /// <summary>
        /// These bindings are JsonIgnore and have no DatabaseField, so they are neither serialized
        /// nor stored. They hold only what is set at runtime.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, bool> ExportFieldBindings
        {
            get => rsp;
            set
            {
                // This is a reference check as well. Changing an entry inside the same dictionary
                // does not notify.
                if (Equals(rsp, value))
                {
                    return;
                }
                rsp = value;
                NotifyOfPropertyChange(nameof(ExportFieldBindings));
            }
        }

        [JsonProperty("ExSiteAnaVal")]
        [DatabaseField]
        public bool ExportSiteAnalysisValues
        {
            get => rsq;
            set
            {
                if (rsq == value)
                {
                    return;
                }

                rsq = value;
                NotifyOfPropertyChange(nameof(ExportSiteAnalysisValues));
            }
        }

        [JsonProperty("ExSitePrice")]
        [DatabaseField]
        public bool ExportSitePrices
        {
            get => rsr;
            set
            {
                if (rsr == value)
                {
                    return;
                }

                rsr = value;
                NotifyOfPropertyChange(nameof(ExportSitePrices));
            }
        }

        [JsonProperty("ExCustAnaVal")]
        [DatabaseField]
        public bool ExportCustomerAnalysisValues
        {
            get => rss;
            set
            {
                if (rss == value)
                {
                    return;
                }

                rss = value;
                NotifyOfPropertyChange(nameof(ExportCustomerAnalysisValues));
            }
        }

        /// <summary>
        /// SiteAnalysisValuesName and CustomerAnalysisValuesName share the FieldToken
        /// "Field_AnalysisValues" but are stored under different keys (SiteAnaVal and CustAnaVal).
        /// Each can be set on its own.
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
                // Notifying the enum view keeps SiteAnalysisValues in step with the stored name.
                NotifyOfPropertyChange(nameof(SiteAnalysisValues));
                NotifyOfPropertyChange(nameof(SiteAnalysisValuesName));
            }
        }

        /// <summary>
        /// This is resolved with GetByName from the stored name, which is compared
        /// case-insensitively when set.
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
                // The customer analysis values are notified separately from the site values.
                // Changing one never raises events for the other.
                NotifyOfPropertyChange(nameof(CustomerAnalysisValues));
                NotifyOfPropertyChange(nameof(CustomerAnalysisValuesName));
            }
        }

        [JsonIgnore]
        public BestmixImportExportAnalysisValues CustomerAnalysisValues => BestmixImportExportAnalysisValues.GetByName(CustomerAnalysisValuesName);

        /// <summary>
        /// Currency and both weight units are ListUnit Ids. The type alone does not tell a currency
        /// from a weight unit; only the property that holds the Id does.
        /// </summary>
        [JsonProperty("ExCur")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_CurrencyInFile")]
        public int? ExportCurrencyId
        {
            get => rst;
            set
            {
                if (rst == value)
                {
                    return;
                }

                rst = value;
                NotifyOfPropertyChange(nameof(ExportCurrency));
                NotifyOfPropertyChange(nameof(ExportCurrencyId));
            }
        }

        /// <summary>
        /// This is resolved from ExportCurrencyId on each read and is not persisted.
        /// </summary>
        [JsonIgnore]
        public ListUnit ExportCurrency => GetListObject<ListUnit>(ExportCurrencyId);

        [JsonProperty("ExPWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_PriceWeightUnitInFile")]
        public int? ExportPriceWeightUnitId
        {
            get => rsu;
            set
            {
                if (rsu == value)
                {
                    return;
                }

                rsu = value;
                NotifyOfPropertyChange(nameof(ExportPriceWeightUnit));
                NotifyOfPropertyChange(nameof(ExportPriceWeightUnitId));
            }
        }

        [JsonIgnore]
        public ListUnit ExportPriceWeightUnit => GetListObject<ListUnit>(ExportPriceWeightUnitId);

        /// <summary>
        /// ExportConsumptionWeightUnit is declared before its Id, but it is still only a view of
        /// ExportConsumptionWeightUnitId and is notified by that setter.
        /// </summary>
        [JsonIgnore]
        public ListUnit ExportConsumptionWeightUnit => GetListObject<ListUnit>(ExportConsumptionWeightUnitId);

        [JsonProperty("ECWU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("UiLabel_ConsumptionWeightUnitInFile")]
        public int? ExportConsumptionWeightUnitId
        {
            get => rsv;
            set
            {
                if (rsv == value)
                {
                    return;
                }

                rsv = value;
                // The derived unit is notified before the Id, as in the other Id setters.
                NotifyOfPropertyChange(nameof(ExportConsumptionWeightUnit));
                NotifyOfPropertyChange(nameof(ExportConsumptionWeightUnitId));
            }
        }

        /// <summary>
        /// Like the other bool options, this defaults to false when the JSON key EXN is absent from
        /// stored data.
        /// </summary>
        [JsonProperty("EXN")]
        [DatabaseField]
        public bool ExportNutrients
        {
            get => rsw;
            set
            {
                if (rsw == value)
                {
                    return;
                }

                rsw = value;
                NotifyOfPropertyChange(nameof(ExportNutrients));
            }
        }
    }
}
