/*
 * Exposes application settings, held in a dictionary keyed by setting name, as typed properties
 * that raise change notifications. Scalar settings such as ids, the query empty-value mode and
 * feature switches are read and written straight through to the typed value of their dictionary
 * entry. Structured blob settings are instead copied out into properties when the instance is
 * built from a dictionary. PushBlobsToSettingsDictionary reverses that copy by writing the blob
 * properties, plus freshly assembled system and connector blobs, back into the entries. Edits held
 * only in blob properties therefore reach the dictionary only once it has been called.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.SyncSettings;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Helpers
{
    public partial class ApplicationSettings: OverwritableObjectWithListObjects, IHasFieldErrors
    {
        /// <summary>
        /// Backing field of SystemSettings. The dictionary constructor fills it, but
        /// PushBlobsToSettingsDictionary does not write this object back; it builds a new
        /// SystemSettings from the individual id properties instead.
        /// </summary>
        private SystemSettings _systemSettings;
        private FolderDefaultTemplates _customerFolderDefaultTemplates;
        private FolderDefaultTemplates _recipeFolderDefaultTemplates;
        private FolderDefaultTemplates _rationFolderDefaultTemplates;
        private FolderDefaultTemplates _recipeProjectFolderDefaultTemplates;
        private FolderDefaultTemplates _rationProjectFolderDefaultTemplates;
        private FolderDefaultTemplates _ingredientFolderDefaultTemplates;
        private ProductMasterDetailSettings _productMasterDetailsSettings;
        private CodeSettingsDetails _codeSettingsDetails;
        private FolderDefaultTemplates _productMasterFolderDefaultTemplates;
        private ConnectorCrossReferenceTableSelections _myAfzConnectorCrossReferenceTables;
        private ConnectorCrossReferenceTableSelections _myCvbConnectorCrossReferenceTables;
        private ConnectorCrossReferenceTableSelections _myLivestockConnectorCrossReferenceTables;
        private ConnectorCrossReferenceTableSelections _exessConnectorCrossReferenceTables;
        private ConnectorCrossReferenceTableSelections _myFeedPrintCrossReferenceTables;
        private string _textValue1;
        private string _textValue2;
        private string _textValue3;
        private ConnectorCrossReferenceTableSelections _dairySimConnectorCrossReferenceTables;
        private GeneralSyncSettings _generalSyncSettings;
        private Blobs.EvaluationOptimizationSettings _evaluationOptimizationSettings;

        #region constructors

        /// <summary>
        /// Leaves ApplicationSettingsByKey null and loads no blob properties.
        /// </summary>
        public ApplicationSettings()
        {
        }

        /// <summary>
        /// Takes the dictionary from whichever kind of context is passed: a client context supplies
        /// it directly, and a server context supplies it through CacheApplicationSettings. A
        /// context implementing both interfaces ends with the server's dictionary because that
        /// check runs second. A context implementing neither leaves the dictionary null. Unlike the
        /// dictionary constructor, this one loads no blob properties.
        /// </summary>
        public ApplicationSettings(INorrorelContext context)
        {
            var clientContext = context as INorrorelClientContext;
            if (clientContext != null)
            {
                this.ApplicationSettingsByKey = clientContext.ApplicationSettings;
            }
            var serverContext = context as INorrorelServerContext;
            if (serverContext != null)
            {
                this.ApplicationSettingsByKey = serverContext.CacheApplicationSettings();
            }
        }

        /// <summary>
        /// Keeps the passed dictionary itself rather than a copy, so the id and switch setters
        /// write into the caller's dictionary at once. Each blob is then read once into its
        /// property. An entry whose value is null gives a null property, and a value of another
        /// type throws InvalidCastException in GetBlobObjectValue.
        /// </summary>
        public ApplicationSettings(Dictionary<string, IApplicationSetting> applicationSettings)
        {
            this.ApplicationSettingsByKey = applicationSettings;
            CustomerFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.CustomerFoldersDefaultTemplate);
            RecipeFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.RecipeFoldersDefaultTemplate);
            RationFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.RationFoldersDefaultTemplate);
            RecipeProjectFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.RecipeProjectFoldersDefaultTemplate);
            RationProjectFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.RationProjectFoldersDefaultTemplate);
            IngredientFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.IngredientFoldersDefaultTemplate);
            ProductMasterDetailsSettings = GetBlobObjectValue<ProductMasterDetailSettings>(BestmixApplicationSettingKey.Product_ProductMasterDetails);
            CodeSettingsDetails = GetBlobObjectValue<CodeSettingsDetails>(BestmixApplicationSettingKey.CodeSettingsDetails);
            ProductMasterFolderDefaultTemplates = GetBlobObjectValue<FolderDefaultTemplates>(BestmixApplicationSettingKey.ProductMasterFoldersDefaultTemplate);
            GeneralSyncSettings = GetBlobObjectValue<GeneralSyncSettings>(BestmixApplicationSettingKey.SynchronizationSettingsGeneral);
            SystemSettings = GetBlobObjectValue<SystemSettings>(BestmixApplicationSettingKey.SystemSettings);
            MyAfzConnectorCrossReferenceTables = GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(BestmixApplicationSettingKey.MyAfzConnectorCrossReferenceTables);
            MyCvbConnectorCrossReferenceTables = GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(BestmixApplicationSettingKey.MyCvbConnectorCrossReferenceTables);
            MyLivestockConnectorCrossReferenceTables = GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(BestmixApplicationSettingKey.MyLivestockConnectorCrossReferenceTables);
            ExessConnectorCrossReferenceTables = GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(BestmixApplicationSettingKey.ExESSConnectorCrossReferenceTables);
            MyFeedPrintCrossReferenceTables = GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(BestmixApplicationSettingKey.MyFeedPrintCrossReferenceTables);
            EvaluationOptimizationSettings = GetBlobObjectValue<Blobs.EvaluationOptimizationSettings>(
                BestmixApplicationSettingKey.EvaluationOptimizationSettings);
            DairySimConnectorCrossReferenceTables =
                GetBlobObjectValue<ConnectorCrossReferenceTableSelections>(
                    BestmixApplicationSettingKey.DairySimConnectorCrossReferenceTables);
        }

        /// <summary>
        /// Get-only, so only the constructors can assign it. The id, query and switch properties
        /// read and write its entries in place.
        /// </summary>
        public Dictionary<string, IApplicationSetting> ApplicationSettingsByKey { get; }
        #endregion

        public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();

        /// <summary>
        /// Uses the Dictionary indexer, so a key absent from the dictionary throws
        /// KeyNotFoundException and the remaining writes are skipped. Folder templates, product
        /// master details, code settings, general sync and evaluation blobs are stored as the very
        /// objects their properties hold. The system settings and all six connector entries are
        /// rebuilt as new objects from flat id properties, and each Opteinics field takes its value
        /// from the CalveTix-named property. Any field not listed keeps its type's default. For
        /// example, MyLivestock gets only ParameterCrossReferenceId, so an ingredient id set on
        /// MyLivestockConnectorCrossReferenceTables is not pushed.
        /// </summary>
        public void PushBlobsToSettingsDictionary()
        {
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.RecipeFoldersDefaultTemplate.Name]).Value = RecipeFolderDefaultTemplates;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.RationFoldersDefaultTemplate.Name]).Value = RationFolderDefaultTemplates;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.RecipeProjectFoldersDefaultTemplate.Name]).Value = RecipeProjectFolderDefaultTemplates;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.RationProjectFoldersDefaultTemplate.Name]).Value = RationProjectFolderDefaultTemplates;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.CustomerFoldersDefaultTemplate.Name]).Value = CustomerFolderDefaultTemplates;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.IngredientFoldersDefaultTemplate.Name]).Value = IngredientFolderDefaultTemplates;

            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.Product_ProductMasterDetails.Name]).Value = ProductMasterDetailsSettings;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.CodeSettingsDetails.Name]).Value = CodeSettingsDetails;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.ProductMasterFoldersDefaultTemplate.Name]).Value = ProductMasterFolderDefaultTemplates;

            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.SynchronizationSettingsGeneral.Name]).Value = GeneralSyncSettings;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.EvaluationOptimizationSettings.Name]).Value = EvaluationOptimizationSettings;
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.SystemSettings.Name]).Value = new SystemSettings
            {
                SystemNutrientDryMatterId = SystemNutrientDryMatterId,
                SystemNutrientMoistureId = SystemNutrientMoistureId,
                SystemNutrientDensityId = SystemNutrientDensityId,
                BaseUnitWeightId = BaseUnitWeightId,
                BaseUnitOtherId = BaseUnitOtherId,
                BaseUnitCurrencyId = BaseUnitCurrencyId,
                DefaultUserSettingsProfileId = DefaultUserSettingsProfileId,
                ReferenceExternalConstraintId = ReferenceExternalConstraintId,
                OpteinicsIngredientCrossReferenceId = CalveTixIngredientCrossReferenceId,
                OpteinicsUnitSystemId = CalveTixUnitSystemId,
                OpteinicsInputParameterCrossReferenceId = CalveTixInputParameterCrossReferenceId,
                OpteinicsRecipeRationParameterCrossReferenceId = CalveTixRecipeRationParameterCrossReferenceId,
                OpteinicsLifeCycleStageParameterCrossReferenceId = CalveTixLifeCycleStageParameterCrossReferenceId,
                OpteinicsLifeCycleStageParameterId = CalveTixLifeCycleStageParameterId,
                OpteinicsResultParameterCrossReferenceId = CalveTixResultParameterCrossReferenceId,
                SustellIngredientCrossReferenceId = SustellIngredientCrossReferenceId,
                SustellOriginCrossReferenceId = SustellOriginCrossReferenceId,
                SustellAnimalTypeCrossReferenceId = SustellAnimalTypeCrossReferenceId,
                SustellUnitSystemId = SustellUnitSystemId,
                SustellInputParameterCrossReferenceId = SustellInputParameterCrossReferenceId,
                SustellResultParameterCrossReferenceId = SustellResultParameterCrossReferenceId,
                SustellNutrientCrossReferenceId = SustellNutrientCrossReferenceId,
                KeyUserEmailAddressId = KeyUserEmailAddressId,
                CalculateIngredientOutputLanguageId = CalculateIngredientOutputLanguageId,
                CalculateIngredientOutputUnitSystemId = CalculateIngredientOutputUnitSystemId,
                ImportSamplesDefaultConfigurationId = ImportSamplesDefaultConfigurationId,
                DefaultProductTagFolderId = DefaultProductTagFolderId,
                RecipeAuditTrailNutrientSelectionTableId = RecipeAuditTrailNutrientSelectionTableId
            };
            ((ITypedValue) ApplicationSettingsByKey[BestmixApplicationSettingKey.MyAfzConnectorCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    IngredientCrossReferenceId = MyAfzIngredientCrossReferenceId, 
                    CustomerCrossReferenceId = MyAfzCustomerCrossReferenceId, 
                    SiteCrossReferenceId = MyAfzSiteCrossReferenceId, 
                    NutrientCrossReferenceId = MyAfzNutrientCrossReferenceId, 
                    UnitCrossReferenceId = MyAfzUnitCrossReferenceId, 
                };
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.MyCvbConnectorCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    IngredientCrossReferenceId = MyCvbIngredientCrossReferenceId, 
                    CustomerCrossReferenceId = MyCvbCustomerCrossReferenceId, 
                    SiteCrossReferenceId = MyCvbSiteCrossReferenceId, 
                    NutrientCrossReferenceId = MyCvbNutrientCrossReferenceId, 
                    UnitCrossReferenceId = MyCvbUnitCrossReferenceId,
                };
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.MyLivestockConnectorCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    ParameterCrossReferenceId = MyLivestockParameterCrossReferenceId, 
                };
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.ExESSConnectorCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    IngredientCrossReferenceId = ExessIngredientCrossReferenceId, 
                    RecipeCrossReferenceId = ExessRecipeCrossReferenceId, 
                    ProductMasterCrossReferenceId = ExessProductMasterCrossReferenceId, 
                    LanguageCrossReferenceId = ExessLanguageCrossReferenceId, 
                    UsePrefixesForIngredient = ExessUsePrefixesForIngredient, 
                };
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.MyFeedPrintCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    IngredientCrossReferenceId = MyFeedPrintIngredientCrossReferenceId, 
                    OriginCrossReferenceId = MyFeedPrintOriginCrossReferenceId, 
                    SiteCrossReferenceId = MyFeedPrintSiteCrossReferenceId, 
                    NutrientCrossReferenceId = MyFeedPrintInputNutrientCrossReferenceId, 
                    MyFeedPrintResultNutrientCrossReferenceId = MyFeedPrintResultNutrientCrossReferenceId,
                };
            ((ITypedValue)ApplicationSettingsByKey[BestmixApplicationSettingKey.DairySimConnectorCrossReferenceTables.Name]).Value =
                new ConnectorCrossReferenceTableSelections
                {
                    CustomerCrossReferenceId = DairySimCustomerCrossReferenceId, 
                    IngredientCrossReferenceId = DairySimCoefficientSetCrossReferenceId, 
                    NutrientCrossReferenceId = DairySimNutrientCrossReferenceId, 
                };
        }

        /// <summary>
        /// Looks up a setting by the key's Name and is used by every id, query and switch property.
        /// Their getters tolerate a null result through ?., but their setters do not: if this
        /// yields null, the setter's .Value assignment throws NullReferenceException.
        /// </summary>
        private IApplicationSetting Get(NorrorelApplicationSettingKey key) => ApplicationSettingsByKey.GetValueForKey(key.Name);

        /// <summary>
        /// Casts the setting to ITypedValue and its Value to TBlob. The ?. turns a null setting
        /// into a null blob, but a Value of another type fails the explicit cast with
        /// InvalidCastException. For example, asking for SystemSettings under the SystemSettings
        /// key returns the stored object or null.
        /// </summary>
        private TBlob GetBlobObjectValue<TBlob>(NorrorelApplicationSettingKey key) where TBlob :BlobObject => (TBlob)((ITypedValue)ApplicationSettingsByKey.GetValueForKey(key.Name))?.Value;

        public SystemSettings SystemSettings
        {
            get { return _systemSettings; }
            set
            {
                // The two-argument Equals treats two nulls, or an equal instance, as no change, so
                // no notification is raised.
                if (Equals(_systemSettings, value)) return;
                _systemSettings = value;
                NotifyOfPropertyChange("SystemSettings");
            }
        }

        #region SystemNutrient

        /// <summary>
        /// Reads null when the entry or its value is null. Unboxing through (int?) accepts a boxed
        /// int, but a boxed value of another numeric type, such as long, throws
        /// InvalidCastException.
        /// </summary>
        public int? SystemNutrientDryMatterId
        {
            get { return (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientDryMatter))?.Value; }
            set
            {
                if (SystemNutrientDryMatterId == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientDryMatter)).Value = value;
                // Also notifies the derived SystemNutrientDryMatter, because it is resolved from
                // this id and bound views would otherwise keep showing the old nutrient.
                NotifyOfPropertyChange("SystemNutrientDryMatter");
                NotifyOfPropertyChange("SystemNutrientDryMatterId");
            }
        }

        public ListNutrient SystemNutrientDryMatter
        {
            get
            {
                // Resolved through GetListObject on every read, with nothing stored in this class,
                // so it follows the id setter immediately. A null id is passed through as is.
                return GetListObject<ListNutrient>(SystemNutrientDryMatterId, true);
            }
        }

        /// <summary>
        /// Same pattern as the dry matter id: a null entry reads as null, and the setter writes
        /// through Get and raises both names.
        /// </summary>
        public int? SystemNutrientMoistureId
        {
            get { return (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientMoisture))?.Value; }
            set
            {
                if (SystemNutrientMoistureId == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientMoisture)).Value = value;
                NotifyOfPropertyChange("SystemNutrientMoisture");
                NotifyOfPropertyChange("SystemNutrientMoistureId");
            }
        }

        /// <summary>
        /// Re-resolved from SystemNutrientMoistureId on each read, so the Moisture notification
        /// from the id setter is enough to refresh it.
        /// </summary>
        public ListNutrient SystemNutrientMoisture => GetListObject<ListNutrient>(SystemNutrientMoistureId, true);

        /// <summary>
        /// Setting the same id again returns before writing, so no notification fires.
        /// </summary>
        public int? SystemNutrientDensityId
        {
            get { return (int?)((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientDensity))?.Value; }
            set
            {
                if (SystemNutrientDensityId == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.SystemNutrientDensity)).Value = value;
                NotifyOfPropertyChange("SystemNutrientDensity");
                NotifyOfPropertyChange("SystemNutrientDensityId");
            }
        }

        /// <summary>
        /// Derived from SystemNutrientDensityId in the same way as the other system nutrients.
        /// </summary>
        public ListNutrient SystemNutrientDensity => GetListObject<ListNutrient>(SystemNutrientDensityId, true);

        #endregion

        #region References

        /// <summary>
        /// Stored as a nullable int in the ReferenceExternalConstraint entry. The setter raises the
        /// derived property's name as well as its own.
        /// </summary>
        public int? ReferenceExternalConstraintId
        {
            get { return (int?)((ITypedValue)Get(BestmixApplicationSettingKey.ReferenceExternalConstraint))?.Value; }
            set
            {
                if (ReferenceExternalConstraintId == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.ReferenceExternalConstraint)).Value = value;
                NotifyOfPropertyChange("ReferenceExternalConstraint");
                NotifyOfPropertyChange("ReferenceExternalConstraintId");
            }
        }

        /// <summary>
        /// Looks up the external constraint for the current id each time it is read.
        /// </summary>
        public ListExternalConstraint ReferenceExternalConstraint => GetListObject<ListExternalConstraint>(ReferenceExternalConstraintId, true);

    #endregion

    #region queries

    /// <summary>
    /// The stored value is a name string. When the entry or its value is null, the getter falls
    /// back to the AsEmpty name, so QueryEmptyValues then resolves to AsEmpty. A stored non-string
    /// value fails the string cast.
    /// </summary>
    public string BestmixQueryEmptyValuesAsName
        {
            get { return (string)((ITypedValue)Get(BestmixApplicationSettingKey.QueryEmptyValues))?.Value ?? BestmixQueryEmptyValuesAs.AsEmpty.Name; }
            set
            {
                // string.Equals here is ordinal and case-sensitive, so a name differing only in
                // case is written and raises both notifications.
                if (string.Equals(BestmixQueryEmptyValuesAsName, value)) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.QueryEmptyValues)).Value = value;
                // Raises QueryEmptyValues as well, because that property is computed from this
                // name.
                NotifyOfPropertyChange("QueryEmptyValues");
                NotifyOfPropertyChange("BestmixQueryEmptyValuesAsName");
            }
        }

        /// <summary>
        /// Converted from the stored name on every read, so it always follows the latest setter
        /// call.
        /// </summary>
        public BestmixQueryEmptyValuesAs QueryEmptyValues => BestmixQueryEmptyValuesAs.GetByName(BestmixQueryEmptyValuesAsName);

        #endregion

        #region feature switches

        /// <summary>
        /// A missing or null value reads as false. Assigning false to an unset entry therefore
        /// returns early and leaves the entry's value null.
        /// </summary>
        public bool UseRecipeVersions
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseRecipeVersions))?.Value ?? false; }
            set
            {
                // The comparison is against the getter's result after the default is applied, not
                // against the raw stored value.
                if (UseRecipeVersions == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseRecipeVersions)).Value = value;
                NotifyOfPropertyChange("UseRecipeVersions");
            }
        }

        /// <summary>
        /// Defaults to false like the other switches. Only its own name is notified, since no
        /// derived property reads it here.
        /// </summary>
        public bool UseRecipeStatuses
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseRecipeStatuses))?.Value ?? false; }
            set
            {
                if (UseRecipeStatuses == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseRecipeStatuses)).Value = value;
                NotifyOfPropertyChange("UseRecipeStatuses");
            }
        }

        /// <summary>
        /// Uses the UseStatuses entry, separate from UseRecipeStatuses, so setting one does not
        /// change the other.
        /// </summary>
        public bool UseStatuses
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseStatuses))?.Value ?? false; }
            set
            {
                if (UseStatuses == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseStatuses)).Value = value;
                NotifyOfPropertyChange("UseStatuses");
            }
        }

        /// <summary>
        /// The key is spelled EnableCustomerOverViewFilter while the property and its notification
        /// use EnableCustomerOverviewFilter. Bindings must use the property's spelling.
        /// </summary>
        public bool EnableCustomerOverviewFilter
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.EnableCustomerOverViewFilter))?.Value ?? false; }
            set
            {
                if (EnableCustomerOverviewFilter == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.EnableCustomerOverViewFilter)).Value = value;
                NotifyOfPropertyChange("EnableCustomerOverviewFilter");
            }
        }

        /// <summary>
        /// A stored value that is not a bool fails the (bool?) unboxing with InvalidCastException
        /// rather than falling back to false.
        /// </summary>
        public bool EnablePackaging
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.EnablePackaging))?.Value ?? false; }
            set
            {
                if (EnablePackaging == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.EnablePackaging)).Value = value;
                NotifyOfPropertyChange("EnablePackaging");
            }
        }

        /// <summary>
        /// The only switch here whose default is true. A null entry reads as true, so assigning
        /// true returns early and leaves the entry null, while assigning false stores false and
        /// notifies.
        /// </summary>
        public bool UseDimensions
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseDimensions))?.Value ?? true; }
            set
            {
                if (UseDimensions == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseDimensions)).Value = value;
                NotifyOfPropertyChange("UseDimensions");
            }
        } 

        /// <summary>
        /// Defaults to false. The setter writes through Get, so the entry must exist or the
        /// assignment throws.
        /// </summary>
        public bool UseArticles
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseArticles))?.Value ?? false; }
            set
            {
                if (UseArticles == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseArticles)).Value = value;
                NotifyOfPropertyChange("UseArticles");
            }
        }

        /// <summary>
        /// Defaults to false like most switches above. Only a change from the effective value
        /// writes and notifies.
        /// </summary>
        public bool UseCompendiumRules
        {
            get { return (bool?)((ITypedValue)Get(BestmixApplicationSettingKey.UseCompendiumRules))?.Value ?? false; }
            set
            {
                if (UseCompendiumRules == value) return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseCompendiumRules)).Value = value;
                NotifyOfPropertyChange("UseCompendiumRules");
            }
        } 

        #endregion

    }
}
