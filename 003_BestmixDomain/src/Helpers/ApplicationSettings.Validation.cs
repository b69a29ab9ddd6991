/*
 * Exposes application settings as typed properties, most of them backed by key-indexed setting
 * entries that are reached through Get(key) and cast to ITypedValue. Each getter converts the
 * stored object with an "as" cast, so a missing entry or a value of the wrong type becomes null,
 * false or a fixed fallback. Each setter returns early when the value is unchanged, then writes
 * the entry and raises change notifications, including for the derived properties that read the
 * same entry. Validate clears FieldErrors and refills it from the current settings, gated by
 * requirement and feature flags that the caller passes in. IsDairySimConfigured combines flags
 * from a DairySimData object with the presence of two cross-reference ids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Helpers
{
    public partial class ApplicationSettings : OverwritableObjectWithListObjects, IHasFieldErrors
    {
        /// <summary>
        /// Resolves the list object from DairySimInputParameterCrossReferenceId each time it is
        /// read, so it always follows whatever id is currently stored.
        /// </summary>
        public ListCrossReferenceTable DairySimInputParameterCrossReference =>
            GetListObject<ListCrossReferenceTable>(DairySimInputParameterCrossReferenceId, true);

        /// <summary>
        /// Stored under the DairySimResultParameterCrossReference setting key. A missing entry, or
        /// a value that is not an int, reads as null.
        /// </summary>
        public int? DairySimResultParameterCrossReferenceId
        {
            get =>
                ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimResultParameterCrossReference))?.Value as int?;

            set
            {
                // An unchanged value returns here, so nothing is written and no change
                // notifications are raised.
                if (DairySimResultParameterCrossReferenceId == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.DairySimResultParameterCrossReference)).Value = value;

                // The object property is derived from the id, so anything bound to it must be told
                // to re-read, as well as anything bound to the id.
                NotifyOfPropertyChange(() => DairySimResultParameterCrossReference);
                NotifyOfPropertyChange(() => DairySimResultParameterCrossReferenceId);
            }
        }

        /// <summary>
        /// Resolved from the result id on every read, which is why that id's setter also notifies
        /// this property.
        /// </summary>
        public ListCrossReferenceTable DairySimResultParameterCrossReference =>
            GetListObject<ListCrossReferenceTable>(DairySimResultParameterCrossReferenceId, true);

        /// <summary>
        /// Returns true only when the object is present, both of its URL validity flags are true
        /// and both DairySim cross-reference ids are set. A null object returns false before any
        /// setting is read.
        /// </summary>
        public bool IsDairySimConfigured(DairySimData dairySimData)
        {
            if (dairySimData == null)
            {
                return false;
            }

            return dairySimData.IsConnectorUrlValid &&
                   dairySimData.IsAuthenticatorUrlValid &&
                   IsDairySimSystemConfigured();
        }

        /// <summary>
        /// This works out to requiring both cross-reference ids. With the input id present, the
        /// answer is whether the result id is present; without the input id it is false whatever
        /// the result id holds. Example: input 5 and result null gives false, and input null and
        /// result 7 also gives false.
        /// </summary>
        private bool IsDairySimSystemConfigured()
        {
            // If DairySimParameterCrossReference exists, all other values should also be filled,
            if (DairySimInputParameterCrossReferenceId.HasValue)
            {
                return DairySimResultParameterCrossReferenceId.HasValue;
            }

            return false;
        }

        #region Connect Credentials

        /// <summary>
        /// Read and written through the BestmixConnectUrl setting entry. A missing entry or a
        /// non-string value reads as null.
        /// </summary>
        public string BestmixConnectUrl
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.BestmixConnectUrl))?.Value as string;

            set
            {
                if (string.Equals(BestmixConnectUrl, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.BestmixConnectUrl)).Value = value;

                NotifyOfPropertyChange(() => BestmixConnectUrl);
            }
        }

        public string BestmixConnectApiKey
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.BestmixConnectApiKey))?.Value as string;

            set
            {
                // This uses the same case-insensitive early return as the URL. A new key that
                // differs from the stored one only in letter casing is not written.
                if (string.Equals(BestmixConnectApiKey, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.BestmixConnectApiKey)).Value = value;

                NotifyOfPropertyChange(() => BestmixConnectApiKey);
            }
        }

        #endregion Connect Credentials

        #region Helpdesk

        public bool EnableHelpdeskReporting
        {
            // The "as bool? == true" pattern turns a missing entry or a non-bool value into false
            // rather than null.
            get => ((ITypedValue)Get(NorrorelApplicationSettingKey.EnableHelpdeskReporting))
                      ?.Value as bool? == true;

            set
            {
                if (EnableHelpdeskReporting == value)
                    return;

                ((ITypedValue)Get(NorrorelApplicationSettingKey.EnableHelpdeskReporting)).Value = value;

                NotifyOfPropertyChange(() => EnableHelpdeskReporting);
            }
        }

        public string KeyUserEmailAddress
        {
            // This is free text. Validate checks its format, and only while
            // EnableHelpdeskReporting is true.
            get => ((ITypedValue)Get(NorrorelApplicationSettingKey.KeyUserEmailAddress))?.Value as string;

            set
            {
                if (string.Equals(KeyUserEmailAddress, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                ((ITypedValue)Get(NorrorelApplicationSettingKey.KeyUserEmailAddress)).Value = value;

                NotifyOfPropertyChange(() => KeyUserEmailAddress);
            }
        }

        /// <summary>
        /// This uses a Bestmix setting key, while the email text and the reporting flag use
        /// Norrorel keys. Each setter writes only its own entry, so changing the address text does
        /// not touch this id.
        /// </summary>
        public int? KeyUserEmailAddressId
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.KeyUserEmailAddressId))
                        ?.Value as int?;

            set
            {
                if (KeyUserEmailAddressId == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.KeyUserEmailAddressId)).Value = value;

                NotifyOfPropertyChange(() => KeyUserEmailAddressId);
            }
        }

        #endregion Helpdesk

        /// <summary>
        /// This value is held in a field instead of a setting entry. Equals(object, object) decides
        /// whether the new instance counts as a change, so an equal replacement is ignored and
        /// raises no notification.
        /// </summary>
        public GeneralSyncSettings GeneralSyncSettings
        {
            get => generalSyncSettings;
            set
            {
                if (Equals(generalSyncSettings, value))
                    return;

                generalSyncSettings = value;
                NotifyOfPropertyChange(() => GeneralSyncSettings);
            }
        }

        public DateTime? LastRefMapRegenerateDate
        {
            // A missing entry or a non-DateTime value reads as null.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.LastRefMapRegenerateDate))
                        ?.Value as DateTime?;

            set
            {
                if (LastRefMapRegenerateDate == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.LastRefMapRegenerateDate)).Value = value;

                NotifyOfPropertyChange(() => LastRefMapRegenerateDate);
            }
        }

        public bool AutomaticallyCreateProductMaster
        {
            // A missing entry or a non-bool value reads as false, so the feature is off unless
            // true is stored.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.AutomaticallyCreateProductMaster))
                       ?.Value as
                       bool? == true;

            set
            {
                if (AutomaticallyCreateProductMaster == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.AutomaticallyCreateProductMaster)).Value = value;

                NotifyOfPropertyChange(() => AutomaticallyCreateProductMaster);
            }
        }

        /// <summary>
        /// The property accepts any int?, but Validate rejects null as well as zero and negative
        /// values.
        /// </summary>
        public int? ProductVersionStart
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.ProductVersionStartValue))
                        ?.Value as int?;

            set
            {
                if (ProductVersionStart == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.ProductVersionStartValue)).Value = value;

                NotifyOfPropertyChange(() => ProductVersionStart);
            }
        }

        public bool UseTags
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.UseTags))?.Value as bool? == true;

            set
            {
                if (UseTags == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.UseTags)).Value = value;

                // UseProductTags is computed from this flag, so its listeners must re-read
                // whenever the flag changes.
                NotifyOfPropertyChange(() => UseProductTags);
                NotifyOfPropertyChange(() => UseTags);
            }
        }

        public int? DefaultProductTagFolderId
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.DefaultProductTagFolderId))
                        ?.Value as int?;

            set
            {
                if (DefaultProductTagFolderId == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.DefaultProductTagFolderId)).Value = value;

                // There are three notifications because DefaultProductTagFolder resolves from this
                // id and UseProductTags tests whether the id is set.
                NotifyOfPropertyChange(() => DefaultProductTagFolder);
                NotifyOfPropertyChange(() => UseProductTags);
                NotifyOfPropertyChange(() => DefaultProductTagFolderId);
            }
        }

        /// <summary>
        /// Resolved from the folder id on every read.
        /// </summary>
        public ListFolder DefaultProductTagFolder =>
            GetListObject<ListFolder>(DefaultProductTagFolderId, true);

        /// <summary>
        /// Computed from UseTags and the folder id, so it is left out of JSON. It is true only when
        /// tagging is on and a default folder is chosen. Example: UseTags true with no folder id
        /// gives false, and Validate flags that combination.
        /// </summary>
        [JsonIgnore]
        public bool UseProductTags => UseTags && DefaultProductTagFolderId.HasValue;

        public bool SkipDotNetFrameworkCompliance
        {
            // A missing entry or a non-bool value reads as false.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.SkipDotNetFrameworkCompliance))
                      ?.Value as
                      bool? == true;

            set
            {
                if (SkipDotNetFrameworkCompliance == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.SkipDotNetFrameworkCompliance)).Value = value;

                NotifyOfPropertyChange(() => SkipDotNetFrameworkCompliance);
            }
        }

        /// <summary>
        /// Rebuilds FieldErrors from the current settings and the caller's requirement and feature
        /// flags, and returns nothing, so callers read FieldErrors afterwards. Each check runs on
        /// its own and adds one error per offending field. One field can therefore collect several
        /// messages, for example a dry matter id that is both missing and required.
        /// </summary>
        public void Validate(bool areNutrientsRequired, bool isBaseUnitWeightRequired,
                             bool isBaseUnitVolumeRequired, bool isBaseUnitOtherRequired, bool isBaseUnitCurrencyRequired,
                             bool hasFeatureEvaluationOptimization, bool hasFeatureCalveTix,
                             bool hasFeatureLivestock
                             )
        {
            // Clearing first means errors from an earlier run disappear once the values behind
            // them are fixed.
            FieldErrors.Clear();

            // The requirement flags only switch these checks on. When a flag is false, the
            // matching id may stay empty without an error.
            if (areNutrientsRequired && !SystemNutrientDryMatterId.HasValue)
            {
                FieldErrors.AddError(this, o => o.SystemNutrientDryMatter, NorrorelTranslateToken.RequiredValue);
            }

            if (areNutrientsRequired && !SystemNutrientMoistureId.HasValue)
            {
                FieldErrors.AddError(this, o => o.SystemNutrientMoisture, NorrorelTranslateToken.RequiredValue);
            }

            if (isBaseUnitWeightRequired && !BaseUnitWeightId.HasValue)
            {
                FieldErrors.AddError(this, o => o.BaseUnitWeight, NorrorelTranslateToken.RequiredValue);
            }

            if (isBaseUnitVolumeRequired && !BaseUnitVolumeId.HasValue)
            {
                FieldErrors.AddError(this, o => o.BaseUnitVolume, NorrorelTranslateToken.RequiredValue);
            }

            if (isBaseUnitOtherRequired && !BaseUnitOtherId.HasValue)
            {
                FieldErrors.AddError(this, o => o.BaseUnitOther, NorrorelTranslateToken.RequiredValue);
            }

            if (isBaseUnitCurrencyRequired && !BaseUnitCurrencyId.HasValue)
            {
                FieldErrors.AddError(this, o => o.BaseUnitCurrency, NorrorelTranslateToken.RequiredValue);
            }

            // The HasValue guard stops two empty ids, which compare equal, from being reported as
            // the same nutrient. Both fields get the error so that each input shows it.
            if (SystemNutrientDryMatterId.HasValue && SystemNutrientDryMatterId == SystemNutrientMoistureId)
            {
                FieldErrors.AddError(this, o => o.SystemNutrientDryMatter,
                                           BestmixToken.ErrMsg_DryMatterAndMoistureCannotBeSameNutrient);

                FieldErrors.AddError(this, o => o.SystemNutrientMoisture,
                                           BestmixToken.ErrMsg_DryMatterAndMoistureCannotBeSameNutrient);
            }

            // The email is checked only while reporting is enabled. With reporting off, any text
            // passes, including none.
            if (EnableHelpdeskReporting && !ValidationHelper.IsEmailValid(KeyUserEmailAddress))
            {
                FieldErrors.AddError(this, o => o.KeyUserEmailAddress,
                                           BestmixToken.ErrMsg_InvalidEmail);
            }

            if (hasFeatureEvaluationOptimization)
            {
                // The check runs only when the feature flag is set and saving per dimension is
                // explicitly true. A null value fails the "== true" test and skips the check.
                if (ExecuteEvaluationOptimizationWhenSavingPerDimension == true
                    && !ExecuteEvaluationOptimizationWhenSavingDimensionId.HasValue)
                {
                    FieldErrors.AddError(this, o => o.ExecuteEvaluationOptimizationWhenSavingDimension,
                                               NorrorelTranslateToken.RequiredValue);
                }
            }

            // This is an all-or-nothing group. Any filled field turns the check on, and then each
            // field that is still empty gets its own error. Example: with only the URL set, the
            // API user and the API key get errors, while three empty fields produce none. Unlike
            // the CalveTix and livestock groups, this runs whatever feature flags are passed.
            if (MySfrConnectorUrl.IsNotNullOrEmpty() ||
                MySfrConnectorApiUser.IsNotNullOrEmpty() ||
                MySfrConnectorApiKey.IsNotNullOrEmpty())
            {
                if (MySfrConnectorUrl.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MySfrConnectorUrl, BestmixToken.ErrMsg_AllMySfrFieldsMustBeEmptyOrFilled);
                }

                if (MySfrConnectorApiUser.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MySfrConnectorApiUser, BestmixToken.ErrMsg_AllMySfrFieldsMustBeEmptyOrFilled);
                }

                if (MySfrConnectorApiKey.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MySfrConnectorApiKey, BestmixToken.ErrMsg_AllMySfrFieldsMustBeEmptyOrFilled);
                }
            }

            // The same all-or-nothing rule covers four fields, one of them the nutrient
            // cross-reference id inside MyAfzConnectorCrossReferenceTables. Choosing that
            // cross-reference alone is enough to require the URL, the tenant guid and the personal
            // access token.
            if (MyAfzConnectorUrl.IsNotNullOrEmpty() ||
                MyAfzConnectorApiTenantGuid.IsNotNullOrEmpty() ||
                MyAfzConnectorApiPersonalAccessToken.IsNotNullOrEmpty() ||
                MyAfzConnectorCrossReferenceTables.NutrientCrossReferenceId.HasValue)
            {
                if (MyAfzConnectorUrl.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyAfzConnectorUrl, BestmixToken.ErrMsg_AllMyAFZFieldsMustBeEmptyOrFilled);
                }

                if (MyAfzConnectorApiTenantGuid.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyAfzConnectorApiTenantGuid, BestmixToken.ErrMsg_AllMyAFZFieldsMustBeEmptyOrFilled);
                }

                if (MyAfzConnectorApiPersonalAccessToken.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyAfzConnectorApiPersonalAccessToken, BestmixToken.ErrMsg_AllMyAFZFieldsMustBeEmptyOrFilled);
                }

                if (!MyAfzConnectorCrossReferenceTables.NutrientCrossReferenceId.HasValue)
                {
                    // The error is keyed to the nested NutrientCrossReference object property, not
                    // to the id that was tested.
                    FieldErrors.AddError(this, o => o.MyAfzConnectorCrossReferenceTables.NutrientCrossReference, BestmixToken.ErrMsg_AllMyAFZFieldsMustBeEmptyOrFilled);
                }
            }

            // This mirrors the MyAfz group with the MyCvb fields and the MyCvb message.
            if (MyCvbConnectorUrl.IsNotNullOrEmpty() ||
                MyCvbConnectorApiTenantGuid.IsNotNullOrEmpty() ||
                MyCvbConnectorApiPersonalAccessToken.IsNotNullOrEmpty() ||
                MyCvbConnectorCrossReferenceTables.NutrientCrossReferenceId.HasValue)
            {
                if (MyCvbConnectorUrl.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyCvbConnectorUrl, BestmixToken.ErrMsg_AllMyCVBFieldsMustBeEmptyOrFilled);
                }

                if (MyCvbConnectorApiTenantGuid.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyCvbConnectorApiTenantGuid, BestmixToken.ErrMsg_AllMyCVBFieldsMustBeEmptyOrFilled);
                }

                if (MyCvbConnectorApiPersonalAccessToken.IsNullOrEmpty())
                {
                    FieldErrors.AddError(this, o => o.MyCvbConnectorApiPersonalAccessToken, BestmixToken.ErrMsg_AllMyCVBFieldsMustBeEmptyOrFilled);
                }

                if (!MyCvbConnectorCrossReferenceTables.NutrientCrossReferenceId.HasValue)
                {
                    FieldErrors.AddError(this, o => o.MyCvbConnectorCrossReferenceTables.NutrientCrossReference, BestmixToken.ErrMsg_AllMyCVBFieldsMustBeEmptyOrFilled);
                }
            }

            // The CalveTix settings are checked only when the feature is licensed and an
            // environment is set. An empty environment leaves the other fields optional.
            if (hasFeatureCalveTix)
            {
                if (CalveTixEnvironment.IsNotNullOrEmpty())
                {
                    // Once an environment is set, each of the five CalveTix references is required
                    // on its own, and each missing one adds a separate error.
                    if (!CalveTixIngredientCrossReferenceId.HasValue)
                    {
                        FieldErrors.AddError(this,
                                             o => o.CalveTixIngredientCrossReference,
                                             BestmixToken.ErrMsg_RequiredValue);
                    }

                    if (!CalveTixUnitSystemId.HasValue)
                    {
                        FieldErrors.AddError(this,
                                             o => o.CalveTixUnitSystem,
                                             BestmixToken.ErrMsg_RequiredValue);
                    }

                    if (!CalveTixInputParameterCrossReferenceId.HasValue)
                    {
                        FieldErrors.AddError(this,
                                             o => o.CalveTixInputParameterCrossReference,
                                             BestmixToken.ErrMsg_RequiredValue);
                    }

                    if (!CalveTixRecipeRationParameterCrossReferenceId.HasValue)
                    {
                        FieldErrors.AddError(this,
                                             o => o.CalveTixRecipeRationParameterCrossReference,
                                             BestmixToken.ErrMsg_RequiredValue);
                    }

                    if (!CalveTixResultParameterCrossReferenceId.HasValue)
                    {
                        FieldErrors.AddError(this,
                                             o => o.CalveTixResultParameterCrossReference,
                                             BestmixToken.ErrMsg_RequiredValue);
                    }
                }
            }

            // The livestock fields follow the all-or-nothing rule but are checked only when the
            // livestock feature flag is true. With the flag off, partly filled livestock fields
            // produce no error.
            if (hasFeatureLivestock)
            {
                // There are five triggers, including the API parameter id and the parameter
                // cross-reference id. Selecting either of those alone makes the URL, the key and
                // the user required as well.
                if (MyLivestockConnectorUrl.IsNotNullOrEmpty() ||
                    MyLivestockConnectorApiKey.IsNotNullOrEmpty() ||
                    MyLivestockConnectorApiUser.IsNotNullOrEmpty() ||
                    MyLivestockApiParameterId.HasValue ||
                    MyLivestockConnectorCrossReferenceTables.ParameterCrossReferenceId.HasValue)
                {
                    if (MyLivestockConnectorUrl.IsNullOrEmpty())
                    {
                        FieldErrors.AddError(this, o => o.MyLivestockConnectorUrl, BestmixToken.ErrMsg_AllMyLivestockFieldsMustBeEmptyOrFilled);
                    }

                    if (MyLivestockConnectorApiKey.IsNullOrEmpty())
                    {
                        FieldErrors.AddError(this, o => o.MyLivestockConnectorApiKey, BestmixToken.ErrMsg_AllMyLivestockFieldsMustBeEmptyOrFilled);
                    }

                    if (MyLivestockConnectorApiUser.IsNullOrEmpty())
                    {
                        FieldErrors.AddError(this, o => o.MyLivestockConnectorApiUser, BestmixToken.ErrMsg_AllMyLivestockFieldsMustBeEmptyOrFilled);
                    }

                    if (!MyLivestockApiParameterId.HasValue)
                    {
                        FieldErrors.AddError(this, o => o.MyLivestockApiParameter, BestmixToken.ErrMsg_AllMyLivestockFieldsMustBeEmptyOrFilled);
                    }

                    if (!MyLivestockConnectorCrossReferenceTables.ParameterCrossReferenceId.HasValue)
                    {
                        FieldErrors.AddError(this, o => o.MyLivestockConnectorCrossReferenceTables.ParameterCrossReference, BestmixToken.ErrMsg_AllMyLivestockFieldsMustBeEmptyOrFilled);
                    }
                }
            }

            // Null counts as 0, so an unset start value fails together with 0 and negative values;
            // 1 is the smallest accepted value.
            if ((ProductVersionStart ?? 0) <= 0)
            {
                FieldErrors.AddError(this, o => o.ProductVersionStart, BestmixToken.ErrMsg_ProductVersionStartMustBeBiggerThanZero);
            }

            // Each audit-trail retention or selection setting is required only while its matching
            // switch is on.
            if (!IngredientAuditTrailKeepInformationFor.HasValue && IngredientAuditTrailActive)
            {
                FieldErrors.AddError(this, o => o.IngredientAuditTrailKeepInformationFor, BestmixToken.ErrMsg_RequiredValue);
            }

            if (!RecipeAuditTrailKeepInformationFor.HasValue && RecipeAuditTrailActive)
            {
                FieldErrors.AddError(this, o => o.RecipeAuditTrailKeepInformationFor, BestmixToken.ErrMsg_RequiredValue);
            }

            // Turning on analysis values in the recipe audit trail requires a nutrient selection
            // table, whether or not the recipe audit trail itself is active.
            if (!RecipeAuditTrailNutrientSelectionTableId.HasValue && RecipeAuditTrailAnalysisValues)
            {
                FieldErrors.AddError(this, o => o.RecipeAuditTrailNutrientSelectionTable, BestmixToken.ErrMsg_RequiredValue);
            }

            if (!ProductionOrderAuditTrailKeepInformationFor.HasValue && ProductionOrderAuditTrailActive)
            {
                FieldErrors.AddError(this, o => o.ProductionOrderAuditTrailKeepInformationFor, BestmixToken.ErrMsg_RequiredValue);
            }

            // Both maintenance times are required regardless of any flag passed in.
            if (!TimeslotForMaintenanceFromLocalTime.HasValue)
            {
                FieldErrors.AddError(this, o => o.TimeslotForMaintenanceFromLocalTime, BestmixToken.ErrMsg_RequiredValue);
            }

            if (!TimeslotForMaintenanceTillLocalTime.HasValue)
            {
                FieldErrors.AddError(this, o => o.TimeslotForMaintenanceTillLocalTime, BestmixToken.ErrMsg_RequiredValue);
            }

            // The length check runs only when both times exist, so a missing time produces only
            // the required-value error.
            if (TimeslotForMaintenanceFromLocalTime.HasValue && TimeslotForMaintenanceTillLocalTime.HasValue)
            {
                // Only the time of day is used, so the date parts of both values are ignored. The
                // difference is negative when the window crosses midnight.
                var timeslotSpan = TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay - TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay;

                // Both branches enforce a window of at least six hours. Same day: 01:00 to 05:00
                // gives 4 h, which is below 6 h and fails, while 01:00 to 07:00 passes. Overnight:
                // 22:00 to 02:00 gives -20 h, below -18 h, which is a 4 h window and fails, while
                // 20:00 to 03:00 gives -17 h, a 7 h window, and passes. Equal times match neither
                // branch and pass.
                if (TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay > TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay
                        && timeslotSpan < TimeSpan.FromHours(-18)
                    || TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay < TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay
                        && timeslotSpan < TimeSpan.FromHours(6))
                {
                    // Both ends get the same message, since moving either one can fix the window.
                    FieldErrors.AddError(this,
                                         o => o.TimeslotForMaintenanceTillLocalTime,
                                         BestmixToken.ErrMsg_TimeslotForMaintenance);

                    FieldErrors.AddError(this,
                                         o => o.TimeslotForMaintenanceFromLocalTime,
                                         BestmixToken.ErrMsg_TimeslotForMaintenance);
                }
            }

            // Tagging switched on without a default folder is rejected, because UseProductTags
            // would stay false. The error is keyed to the folder object property rather than to
            // the id.
            if (UseTags && !DefaultProductTagFolderId.HasValue)
            {
                FieldErrors.AddError(this, o => o.DefaultProductTagFolder, BestmixToken.ErrMsg_RequiredValue);
            }
        }

        public string CustomExportProductModeName
        {
            // A missing entry or a non-string value reads as the name of
            // BestmixCustomExportProductMode.Default.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.CustomExportProductMode))?.Value as string ??
                   BestmixCustomExportProductMode.Default.Name;

            set
            {
                // The comparison goes through the getter's fallback, so assigning the default name
                // while nothing is stored counts as unchanged and nothing is written. Case is also
                // ignored.
                if (string.Equals(CustomExportProductModeName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.CustomExportProductMode)).Value = value;

                NotifyOfPropertyChange(() => CustomExportProductMode);
                NotifyOfPropertyChange(() => CustomExportProductModeName);
            }
        }

        /// <summary>
        /// Looked up by name on every read, which is why the name setter also notifies this
        /// property.
        /// </summary>
        public BestmixCustomExportProductMode CustomExportProductMode => BestmixCustomExportProductMode.GetByName(CustomExportProductModeName);

        public DateTime? GurobiOnPremiseExpiresOn
        {
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.GurobiOnPremiseExpiresOn))?.Value as DateTime?;

            set
            {
                if (GurobiOnPremiseExpiresOn == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.GurobiOnPremiseExpiresOn)).Value = value;

                // IsActiveGurobiOnPremise is computed from this date, so it is notified along with
                // it.
                NotifyOfPropertyChange(() => IsActiveGurobiOnPremise);
                NotifyOfPropertyChange(() => GurobiOnPremiseExpiresOn);
            }
        }

        /// <summary>
        /// True only for a stored expiry later than DateTime.UtcNow at the moment of reading.
        /// Because it depends on the clock, it can turn false once the date passes, without any
        /// change notification.
        /// </summary>
        [JsonIgnore]
        public bool IsActiveGurobiOnPremise => GurobiOnPremiseExpiresOn.HasValue && GurobiOnPremiseExpiresOn > DateTime.UtcNow;

        public bool MonitorReadTables
        {
            // A missing entry or a non-bool value reads as false.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.MonitorReadTables))?.Value as bool? == true;

            set
            {
                if (MonitorReadTables == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.MonitorReadTables)).Value = value;

                NotifyOfPropertyChange(() => MonitorReadTables);
            }
        }

        public int ThreadCountRecipeMultiblendExecutePostProcessing
        {
            // A missing entry or a non-int value reads as 1. The setter stores whatever int it
            // receives, and Validate does not check this value.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.ThreadCountRecipeMultiblendExecutePostProcessing))?.Value as int? ?? 1;

            set
            {
                if (ThreadCountRecipeMultiblendExecutePostProcessing == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.ThreadCountRecipeMultiblendExecutePostProcessing)).Value = value;

                NotifyOfPropertyChange(() => ThreadCountRecipeMultiblendExecutePostProcessing);
            }
        }

        public int ThreadCountBatchProcessingExecutePostProcessing
        {
            // This has the same default of 1 as the multiblend thread count.
            get => ((ITypedValue)Get(BestmixApplicationSettingKey.ThreadCountBatchProcessingExecutePostProcessing))?.Value as int? ?? 1;

            set
            {
                if (ThreadCountBatchProcessingExecutePostProcessing == value)
                    return;

                ((ITypedValue)Get(BestmixApplicationSettingKey.ThreadCountBatchProcessingExecutePostProcessing)).Value = value;

                NotifyOfPropertyChange(() => ThreadCountBatchProcessingExecutePostProcessing);
            }
        }

        /// <summary>
        /// Field-backed like GeneralSyncSettings, with the same Equals-based early return before
        /// replacing the instance.
        /// </summary>
        public EvaluationOptimizationSettings EvaluationOptimizationSettings
        {
            get => evaluationOptimizationSettings;
            set
            {
                if (Equals(evaluationOptimizationSettings, value))
                    return;

                evaluationOptimizationSettings = value;

                NotifyOfPropertyChange(() => EvaluationOptimizationSettings);
            }
        }
    }
}
