/*
 * Maps connector settings for Sustell, MyCvb, my-livestock, Exess, sample import and CalveTix onto
 * typed properties backed by keyed setting entries that Get looks up. Each keyed getter reads the
 * entry's Value through a null-conditional cast, so a missing entry or stored null reads as null.
 * Each setter returns early on an unchanged value, writes the entry, and then raises change
 * notifications for the property and for any property computed from it. Most integer ids pair with
 * a read-only property that resolves the id to a list object through GetListObject, which is why
 * their setters notify both names. The CalveTix group ends with a check that combines a URL flag
 * from CalveTixData with which ids are set, depending on project and dairy-cattle flags.
 */
using Bestmix.Domain.NorrorelEnums;
using System;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Dtos.CalveTix;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Application settings, i.e. these are domain object database settings that are desined to be application wide.
    /// However, this object only designates default settings that are later on copied per user.
    /// Application settings are the set of base values that may be overwritten once per user
    /// </summary>
    ///
    ///<Category>Collaboration</Category>
    public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
    {
        #region SUSTELL
        /// <summary>
        /// Environment name for Sustell. Changing it also raises the two Sustell configured flags,
        /// so anything bound to them re-reads them after the value changes.
        /// </summary>
        public string SustellEnvironment
        {
            // The ?. operator makes the getter return null when Get finds no entry. A stored value
            // that is not a string makes the cast throw.
            get => (string)Get(BestmixApplicationSettingKey.SustellEnvironment)?.Value;
            set
            {
                // Static string.Equals compares ordinally and treats two nulls as equal. Assigning
                // the current value, including null over null, therefore returns before any write
                // or notification.
                if (string.Equals(SustellEnvironment, value)) return;
                // Unlike the getter, this line uses Get's result directly without ?., so writing
                // depends on Get returning an entry for the key.
                Get(BestmixApplicationSettingKey.SustellEnvironment).Value = value;
                // All notifications are raised after the new value is stored, so handlers that
                // read these properties see the updated value. The configured flags come first and
                // the property itself last.
                NotifyOfPropertyChange(() => IsSustellSystemConfigured);
                NotifyOfPropertyChange(() => IsSustellConfigured);
                NotifyOfPropertyChange(() => SustellEnvironment);
            }
        }

        /// <summary>
        /// Customer id string for Sustell. It follows the same compare, write and notify sequence
        /// as the environment, including both configured flags.
        /// </summary>
        public string SustellCustomerId
        {
            get => (string)Get(BestmixApplicationSettingKey.SustellCustomerId)?.Value;
            set
            {
                if (string.Equals(SustellCustomerId, value)) return;
                Get(BestmixApplicationSettingKey.SustellCustomerId).Value = value;
                NotifyOfPropertyChange(() => IsSustellSystemConfigured);
                NotifyOfPropertyChange(() => IsSustellConfigured);
                NotifyOfPropertyChange(() => SustellCustomerId);
            }
        }

        /// <summary>
        /// Id of the cross-reference table used for Sustell ingredients, stored as a nullable
        /// integer that is null while unset.
        /// </summary>
        public int? SustellIngredientCrossReferenceId
        {
            // The (int?) cast unboxes the stored object. A boxed int or null works, while any
            // other stored type throws InvalidCastException.
            get => (int?)Get(BestmixApplicationSettingKey.SustellIngredientCrossReference)?.Value;
            set
            {
                // Lifted == on int? treats null == null as true and null == 5 as false. So setting
                // 5 over null, or clearing 5 to null, both write and notify, while repeating null
                // does nothing.
                if (SustellIngredientCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.SustellIngredientCrossReference).Value = value;
                // SustellIngredientCrossReference is computed from this id, so it is notified so
                // that bindings fetch the table for the new id.
                NotifyOfPropertyChange(() => SustellIngredientCrossReference);
                NotifyOfPropertyChange(() => IsSustellSystemConfigured);
                NotifyOfPropertyChange(() => IsSustellConfigured);
                NotifyOfPropertyChange(() => SustellIngredientCrossReferenceId);
            }
        }

        /// <summary>
        /// Evaluated on each read by passing the current id to GetListObject. The property keeps no
        /// copy of its own, so an id change shows up on the next read.
        /// </summary>
        public ListCrossReferenceTable SustellIngredientCrossReference => GetListObject<ListCrossReferenceTable>(SustellIngredientCrossReferenceId);

        /// <summary>
        /// Nutrient cross-reference id for Sustell. Like the ingredient id, it raises its resolved
        /// table and both Sustell configured flags when it changes.
        /// </summary>
        public int? SustellNutrientCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.SustellNutrientCrossReference)?.Value;
            set
            {
                if (SustellNutrientCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.SustellNutrientCrossReference).Value = value;
                NotifyOfPropertyChange(() => SustellNutrientCrossReference);
                NotifyOfPropertyChange(() => IsSustellSystemConfigured);
                NotifyOfPropertyChange(() => IsSustellConfigured);
                NotifyOfPropertyChange(() => SustellNutrientCrossReferenceId);
            }
        }
        #endregion

        #region MYCVB
        /// <summary>
        /// MyCvb ids raise only their own id and resolved-table notifications. No configured flag
        /// is notified for this group.
        /// </summary>
        public int? MyCvbSiteCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.MyCvbSiteCrossReference)?.Value;
            set
            {
                if (MyCvbSiteCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.MyCvbSiteCrossReference).Value = value;
                NotifyOfPropertyChange(() => MyCvbSiteCrossReference);
                NotifyOfPropertyChange(() => MyCvbSiteCrossReferenceId);
            }
        }

        /// <summary>
        /// Resolves the site cross-reference id through GetListObject on each read.
        /// </summary>
        public ListCrossReferenceTable MyCvbSiteCrossReference =>
            GetListObject<ListCrossReferenceTable>(MyCvbSiteCrossReferenceId);

        /// <summary>
        /// Nutrient cross-reference id for MyCvb, paired with MyCvbNutrientCrossReference below.
        /// </summary>
        public int? MyCvbNutrientCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.MyCvbNutrientCrossReference)?.Value;
            set
            {
                if (MyCvbNutrientCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.MyCvbNutrientCrossReference).Value = value;
                NotifyOfPropertyChange(() => MyCvbNutrientCrossReference);
                NotifyOfPropertyChange(() => MyCvbNutrientCrossReferenceId);
            }
        }

        public ListCrossReferenceTable MyCvbNutrientCrossReference =>
            GetListObject<ListCrossReferenceTable>(MyCvbNutrientCrossReferenceId);


        /// <summary>
        /// Unit cross-reference id for MyCvb, paired with MyCvbUnitCrossReference below.
        /// </summary>
        public int? MyCvbUnitCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.MyCvbUnitCrossReference)?.Value;
            set
            {
                if (MyCvbUnitCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.MyCvbUnitCrossReference).Value = value;
                NotifyOfPropertyChange(() => MyCvbUnitCrossReference);
                NotifyOfPropertyChange(() => MyCvbUnitCrossReferenceId);
            }
        }

        public ListCrossReferenceTable MyCvbUnitCrossReference =>
            GetListObject<ListCrossReferenceTable>(MyCvbUnitCrossReferenceId);
        #endregion

        #region MY-LIVESTOCK
        /// <summary>
        /// String settings for the my-livestock connector. No other property here is computed from
        /// them, so each setter raises a single notification.
        /// </summary>
        public string MyLivestockConnectorUrl
        {
            get => (string)Get(BestmixApplicationSettingKey.MyLivestockConnectorUrl)?.Value;
            set
            {
                if (string.Equals(MyLivestockConnectorUrl, value)) return;
                Get(BestmixApplicationSettingKey.MyLivestockConnectorUrl).Value = value;
                NotifyOfPropertyChange(() => MyLivestockConnectorUrl);
            }
        }

        /// <summary>
        /// API user string, compared ordinally and written only when it differs from the stored
        /// value.
        /// </summary>
        public string MyLivestockConnectorApiUser
        {
            get => (string)Get(BestmixApplicationSettingKey.MyLivestockConnectorApiUser)?.Value;
            set
            {
                if (string.Equals(MyLivestockConnectorApiUser, value)) return;
                Get(BestmixApplicationSettingKey.MyLivestockConnectorApiUser).Value = value;
                NotifyOfPropertyChange(() => MyLivestockConnectorApiUser);
            }
        }

        /// <summary>
        /// API key string, handled like the other connector strings as a plain value in its setting
        /// entry.
        /// </summary>
        public string MyLivestockConnectorApiKey
        {
            get => (string)Get(BestmixApplicationSettingKey.MyLivestockConnectorApiKey)?.Value;
            set
            {
                if (string.Equals(MyLivestockConnectorApiKey, value)) return;
                Get(BestmixApplicationSettingKey.MyLivestockConnectorApiKey).Value = value;
                NotifyOfPropertyChange(() => MyLivestockConnectorApiKey);
            }
        }

        /// <summary>
        /// Held in a backing field instead of a keyed setting entry, so it bypasses Get and returns
        /// whatever was last assigned on this instance.
        /// </summary>
        public ConnectorCrossReferenceTableSelections MyLivestockConnectorCrossReferenceTables
        {
            get => _myLivestockConnectorCrossReferenceTables;
            set
            {
                // Static object.Equals handles null on either side and otherwise calls the
                // instance's Equals, which is reference equality unless the type overrides it.
                if (Equals(_myLivestockConnectorCrossReferenceTables, value)) return;
                _myLivestockConnectorCrossReferenceTables = value;
                NotifyOfPropertyChange(() => MyLivestockConnectorCrossReferenceTables);
            }
        }

        /// <summary>
        /// Id of the parameter cross-reference table for my-livestock, resolved by
        /// MyLivestockParameterCrossReference.
        /// </summary>
        public int? MyLivestockParameterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.MyLivestockParameterCrossReference)?.Value;
            set
            {
                if (MyLivestockParameterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.MyLivestockParameterCrossReference).Value = value;
                NotifyOfPropertyChange(() => MyLivestockParameterCrossReference);
                NotifyOfPropertyChange(() => MyLivestockParameterCrossReferenceId);
            }
        }

        public ListCrossReferenceTable MyLivestockParameterCrossReference => GetListObject<ListCrossReferenceTable>(MyLivestockParameterCrossReferenceId);

        /// <summary>
        /// Id of a single parameter rather than a cross-reference table. MyLivestockApiParameter
        /// resolves it as a ListParameter.
        /// </summary>
        public int? MyLivestockApiParameterId
        {
            get => (int?)Get(BestmixApplicationSettingKey.MyLivestockApiParameter)?.Value;
            set
            {
                if (MyLivestockApiParameterId == value) return;
                Get(BestmixApplicationSettingKey.MyLivestockApiParameter).Value = value;
                NotifyOfPropertyChange(() => MyLivestockApiParameter);
                NotifyOfPropertyChange(() => MyLivestockApiParameterId);
            }
        }

        /// <summary>
        /// Resolved through the same GetListObject call as the tables, but typed as ListParameter.
        /// </summary>
        public ListParameter MyLivestockApiParameter => GetListObject<ListParameter>(MyLivestockApiParameterId);
        #endregion

        #region EXES
        /// <summary>
        /// Connector URL for Exess, stored as a plain string with no derived property.
        /// </summary>
        public string ExessConnectorUrl
        {
            get => (string)Get(BestmixApplicationSettingKey.ExESSConnectorUrl)?.Value;
            set
            {
                if (string.Equals(ExessConnectorUrl, value)) return;
                Get(BestmixApplicationSettingKey.ExESSConnectorUrl).Value = value;
                NotifyOfPropertyChange(() => ExessConnectorUrl);
            }
        }

        public string ExessConnectorGhsVersionName
        {
            // When the entry is missing or holds null, the getter returns the name of
            // BestmixGhsVersion.CLP instead of null. Callers therefore never see an unset value
            // here.
            get => (string)Get(BestmixApplicationSettingKey.ExESSConnectorGHSVersion)?.Value ?? BestmixGhsVersion.CLP.Name;
            set
            {
                // The comparison uses the getter, so it includes the fallback. Example: with
                // nothing stored, assigning the CLP name compares equal and returns without
                // storing anything. Assigning null compares the CLP name against null, so it
                // writes null again and notifies.
                if (string.Equals(ExessConnectorGhsVersionName, value)) return;
                Get(BestmixApplicationSettingKey.ExESSConnectorGHSVersion).Value = value;
                // ExessConnectorGhsVersion is computed from the name, so it is notified together
                // with the name.
                NotifyOfPropertyChange(() => ExessConnectorGhsVersion);
                NotifyOfPropertyChange(() => ExessConnectorGhsVersionName);
            }
        }
        /// <summary>
        /// Converts the current name through GetByName on each read, so an unset entry resolves
        /// from the CLP fallback name.
        /// </summary>
        public BestmixGhsVersion ExessConnectorGhsVersion => BestmixGhsVersion.GetByName(ExessConnectorGhsVersionName);

        /// <summary>
        /// Stored under the ExESSConnectorFolderForText key and resolved to a ListFolder by
        /// ExessConnectorFolder.
        /// </summary>
        public int? ExessConnectorFolderId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ExESSConnectorFolderForText)?.Value;
            set
            {
                if (ExessConnectorFolderId == value) return;
                Get(BestmixApplicationSettingKey.ExESSConnectorFolderForText).Value = value;
                NotifyOfPropertyChange(() => ExessConnectorFolder);
                NotifyOfPropertyChange(() => ExessConnectorFolderId);
            }
        }
        public ListFolder ExessConnectorFolder => GetListObject<ListFolder>(ExessConnectorFolderId);

        /// <summary>
        /// Like the my-livestock selections, this lives in a field and not in a keyed entry, and it
        /// notifies only itself.
        /// </summary>
        public ConnectorCrossReferenceTableSelections ExessConnectorCrossReferenceTables
        {
            get => _exessConnectorCrossReferenceTables;
            set
            {
                if (Equals(_exessConnectorCrossReferenceTables, value)) return;
                _exessConnectorCrossReferenceTables = value;
                NotifyOfPropertyChange(() => ExessConnectorCrossReferenceTables);
            }
        }

        /// <summary>
        /// Ingredient cross-reference id for Exess. Its setter also notifies
        /// ExessIngredientCrossReference.
        /// </summary>
        public int? ExessIngredientCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ExESSIngredientCrossReference)?.Value;
            set
            {
                if (ExessIngredientCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.ExESSIngredientCrossReference).Value = value;
                NotifyOfPropertyChange(() => ExessIngredientCrossReference);
                NotifyOfPropertyChange(() => ExessIngredientCrossReferenceId);
            }
        }
        public ListCrossReferenceTable ExessIngredientCrossReference => GetListObject<ListCrossReferenceTable>(ExessIngredientCrossReferenceId);

        /// <summary>
        /// Recipe cross-reference id for Exess, paired with ExessRecipeCrossReference.
        /// </summary>
        public int? ExessRecipeCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ExESSRecipeCrossReference)?.Value;
            set
            {
                if (ExessRecipeCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.ExESSRecipeCrossReference).Value = value;
                NotifyOfPropertyChange(() => ExessRecipeCrossReference);
                NotifyOfPropertyChange(() => ExessRecipeCrossReferenceId);
            }
        }
        public ListCrossReferenceTable ExessRecipeCrossReference => GetListObject<ListCrossReferenceTable>(ExessRecipeCrossReferenceId);

        /// <summary>
        /// Product-master cross-reference id for Exess, paired with
        /// ExessProductMasterCrossReference.
        /// </summary>
        public int? ExessProductMasterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ExESSProductMasterCrossReference)?.Value;
            set
            {
                if (ExessProductMasterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.ExESSProductMasterCrossReference).Value = value;
                NotifyOfPropertyChange(() => ExessProductMasterCrossReference);
                NotifyOfPropertyChange(() => ExessProductMasterCrossReferenceId);
            }
        }
        public ListCrossReferenceTable ExessProductMasterCrossReference => GetListObject<ListCrossReferenceTable>(ExessProductMasterCrossReferenceId);

        /// <summary>
        /// Language cross-reference id for Exess, paired with ExessLanguageCrossReference.
        /// </summary>
        public int? ExessLanguageCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ExESSLanguageCrossReference)?.Value;
            set
            {
                if (ExessLanguageCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.ExESSLanguageCrossReference).Value = value;
                NotifyOfPropertyChange(() => ExessLanguageCrossReference);
                NotifyOfPropertyChange(() => ExessLanguageCrossReferenceId);
            }
        }
        public ListCrossReferenceTable ExessLanguageCrossReference => GetListObject<ListCrossReferenceTable>(ExessLanguageCrossReferenceId);

        public bool ExessUsePrefixesForIngredient
        {
            // Unboxes to bool? and falls back to false, so a missing entry or stored null reads as
            // false.
            get => (bool?)Get(BestmixApplicationSettingKey.ExESSUsePrefixesForIngredient)?.Value??false;
            set
            {
                // Because of the fallback, assigning false while nothing is stored compares equal
                // and leaves the entry null. Only assigning true, or false after true, writes a
                // value.
                if (ExessUsePrefixesForIngredient == value) return;
                Get(BestmixApplicationSettingKey.ExESSUsePrefixesForIngredient).Value = value;
                NotifyOfPropertyChange(() => ExessUsePrefixesForIngredient);
            }
        }
        #endregion

        #region ImportSamples
        /// <summary>
        /// Id of the default configuration for importing samples, resolved as a ListConfiguration.
        /// </summary>
        public int? ImportSamplesDefaultConfigurationId
        {
            get => (int?)Get(BestmixApplicationSettingKey.ImportSamplesDefaultConfiguration)?.Value;
            set
            {
                if (ImportSamplesDefaultConfigurationId == value) return;
                Get(BestmixApplicationSettingKey.ImportSamplesDefaultConfiguration).Value = value;
                NotifyOfPropertyChange(() => ImportSamplesDefaultConfiguration);
                NotifyOfPropertyChange(() => ImportSamplesDefaultConfigurationId);
            }
        }

        /// <summary>
        /// Resolved through GetListObject on each read from the current id.
        /// </summary>
        public ListConfiguration ImportSamplesDefaultConfiguration => GetListObject<ListConfiguration>(ImportSamplesDefaultConfigurationId);
        #endregion

        #region NutrientPlanetSettings
        /// <summary>
        /// Unlike the Sustell settings, changes to the CalveTix settings notify no configured
        /// property, because the configured check here is a method that needs arguments.
        /// </summary>
        public string CalveTixEnvironment
        {
            // Returns null while the entry is missing. Its setter notifies only this property, as
            // described above.
            get => (string)Get(BestmixApplicationSettingKey.CalveTixEnvironment)?.Value;
            set
            {
                if (string.Equals(CalveTixEnvironment, value)) return;
                Get(BestmixApplicationSettingKey.CalveTixEnvironment).Value = value;
                NotifyOfPropertyChange(() => CalveTixEnvironment);
            }
        }

        /// <summary>
        /// Organization id string for CalveTix, with the same ordinal compare and single
        /// notification as the environment.
        /// </summary>
        public string CalveTixOrganizationId
        {
            get => (string)Get(BestmixApplicationSettingKey.CalveTixOrganizationId)?.Value;
            set
            {
                if (string.Equals(CalveTixOrganizationId, value)) return;
                Get(BestmixApplicationSettingKey.CalveTixOrganizationId).Value = value;
                NotifyOfPropertyChange(() => CalveTixOrganizationId);
            }
        }

        /// <summary>
        /// IsCalveTixSystemConfigured requires this id in every case.
        /// </summary>
        public int? CalveTixIngredientCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixIngredientCrossReference)?.Value;
            set
            {
                if (CalveTixIngredientCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixIngredientCrossReference).Value = value;
                NotifyOfPropertyChange(() => CalveTixIngredientCrossReference);
                NotifyOfPropertyChange(() => CalveTixIngredientCrossReferenceId);
            }
        }

        public ListCrossReferenceTable CalveTixIngredientCrossReference => GetListObject<ListCrossReferenceTable>(CalveTixIngredientCrossReferenceId);

        /// <summary>
        /// Id of the unit system for CalveTix, resolved as a ListUnitSystem rather than a
        /// cross-reference table. The configured check also requires it in every case.
        /// </summary>
        public int? CalveTixUnitSystemId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixUnitSystem)?.Value;
            set
            {
                if (CalveTixUnitSystemId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixUnitSystem).Value = value;
                NotifyOfPropertyChange(() => CalveTixUnitSystem);
                NotifyOfPropertyChange(() => CalveTixUnitSystemId);
            }
        }

        public ListUnitSystem CalveTixUnitSystem => GetListObject<ListUnitSystem>(CalveTixUnitSystemId);

        /// <summary>
        /// The configured check requires this id only when its project argument is true.
        /// </summary>
        public int? CalveTixInputParameterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixInputParameterCrossReference)?.Value;
            set
            {
                if (CalveTixInputParameterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixInputParameterCrossReference).Value = value;
                NotifyOfPropertyChange(() => CalveTixInputParameterCrossReference);
                NotifyOfPropertyChange(() => CalveTixInputParameterCrossReferenceId);
            }
        }

        public ListCrossReferenceTable CalveTixInputParameterCrossReference => GetListObject<ListCrossReferenceTable>(CalveTixInputParameterCrossReferenceId);

        /// <summary>
        /// The property name omits the Input of its key
        /// CalveTixInputRecipeRationParameterCrossReference. The configured check requires it in
        /// every case.
        /// </summary>
        public int? CalveTixRecipeRationParameterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixInputRecipeRationParameterCrossReference)?.Value;
            set
            {
                if (CalveTixRecipeRationParameterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixInputRecipeRationParameterCrossReference).Value = value;
                NotifyOfPropertyChange(() => CalveTixRecipeRationParameterCrossReference);
                NotifyOfPropertyChange(() => CalveTixRecipeRationParameterCrossReferenceId);
            }
        }

        public ListCrossReferenceTable CalveTixRecipeRationParameterCrossReference => GetListObject<ListCrossReferenceTable>(CalveTixRecipeRationParameterCrossReferenceId);

        

        /// <summary>
        /// The configured check requires this id only when its dairyCattle argument is true.
        /// </summary>
        public int? CalveTixLifeCycleStageParameterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixLifeCycleStageParameterCrossReference)?.Value;
            set
            {
                if (CalveTixLifeCycleStageParameterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixLifeCycleStageParameterCrossReference).Value = value;
                NotifyOfPropertyChange(() => CalveTixLifeCycleStageParameterCrossReference);
                NotifyOfPropertyChange(() => CalveTixLifeCycleStageParameterCrossReferenceId);
            }
        }

        public ListCrossReferenceTable CalveTixLifeCycleStageParameterCrossReference => GetListObject<ListCrossReferenceTable>(CalveTixLifeCycleStageParameterCrossReferenceId);

        /// <summary>
        /// Id of a single life-cycle stage parameter, resolved as a ListParameter. Like the
        /// cross-reference above, it is required only when dairyCattle is true.
        /// </summary>
        public int? CalveTixLifeCycleStageParameterId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixLifeCycleStageParameter)?.Value;
            set
            {
                if (CalveTixLifeCycleStageParameterId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixLifeCycleStageParameter).Value = value;
                NotifyOfPropertyChange(() => CalveTixLifeCycleStageParameter);
                NotifyOfPropertyChange(() => CalveTixLifeCycleStageParameterId);
            }
        }

        public ListParameter CalveTixLifeCycleStageParameter => GetListObject<ListParameter>(CalveTixLifeCycleStageParameterId);

        /// <summary>
        /// Result parameter cross-reference id, which the configured check requires in every case.
        /// </summary>
        public int? CalveTixResultParameterCrossReferenceId
        {
            get => (int?)Get(BestmixApplicationSettingKey.CalveTixResultParameterCrossReference)?.Value;
            set
            {
                if (CalveTixResultParameterCrossReferenceId == value) return;
                Get(BestmixApplicationSettingKey.CalveTixResultParameterCrossReference).Value = value;
                NotifyOfPropertyChange(() => CalveTixResultParameterCrossReference);
                NotifyOfPropertyChange(() => CalveTixResultParameterCrossReferenceId);
            }
        }

        public ListCrossReferenceTable CalveTixResultParameterCrossReference => GetListObject<ListCrossReferenceTable>(CalveTixResultParameterCrossReferenceId);

        /// <summary>
        /// Takes the URL validity from the supplied CalveTixData and everything else from these
        /// settings. calveTixData must not be null, because its property is read directly.
        /// </summary>
        public bool IsCalveTixConfigured(CalveTixData calveTixData, bool project, bool dairyCattle)
        {
            // && short-circuits, so when IsConnectorUrlValid is false the result is false and the
            // settings are not inspected.
            return calveTixData.IsConnectorUrlValid && IsCalveTixSystemConfigured(project, dairyCattle);
        }
        /// <summary>
        /// Checks only that the required ids have values. It does not check that GetListObject
        /// finds a matching list object.
        /// </summary>
        private bool IsCalveTixSystemConfigured(bool project, bool dairyCattle)
        {
            // Example: with project false and dairyCattle false, the check needs the ingredient,
            // unit system, recipe ration and result ids. Project true adds the input parameter id,
            // and dairyCattle true adds both life-cycle ids. Any missing one yields false.
            return CalveTixIngredientCrossReferenceId.HasValue
                && CalveTixUnitSystemId.HasValue
                && (!project || CalveTixInputParameterCrossReferenceId.HasValue)
                && CalveTixRecipeRationParameterCrossReferenceId.HasValue
                && (!dairyCattle || CalveTixLifeCycleStageParameterCrossReferenceId.HasValue)
                && (!dairyCattle || CalveTixLifeCycleStageParameterId.HasValue)
                && CalveTixResultParameterCrossReferenceId.HasValue;
        }
        #endregion
    }
}
