/*
 * Holds one record of system-wide settings, each kept as a nullable integer id that points at a
 * list entry and is also exposed as the resolved list object. Only the ids are serialized, each
 * under a short JSON key, while every resolved property is excluded from JSON and rebuilt from its
 * id through the inherited GetListObject each time it is read. Each id setter ignores a write of
 * the value it already holds; otherwise it stores the id and raises change notifications for both
 * the resolved property and the id property, so anything observing either one refreshes. The key
 * property is fixed, so this class adds no state beyond its backing id fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// NotifyOfPropertyChange and GetListObject are inherited, not declared here. Every id property
    /// in this class carries the same four attributes: a JSON key, DatabaseField, ProtectedField
    /// and a FieldToken. A new setting needs all four, a backing field and a setter that notifies
    /// both names, or it will not behave like the rest.
    /// </summary>
    public class SystemSettings : BlobObject
    {
        /// <summary>
        /// The key is read from the SystemSettings entry of the application-setting key type, not
        /// from instance data. It therefore has no setter, is left out of JSON and is declared as
        /// domain key field number 1.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(1)]
        public string Id => BestmixApplicationSettingKey.SystemSettings.Name;

        #region SystemNutrientDryMatterId

        /// <summary>
        /// Starts as null, meaning no dry matter nutrient is selected. It holds an id for
        /// GetListObject to resolve, never the nutrient object itself.
        /// </summary>
        private int? _systemNutrientDryMatterId;

        /// <summary>
        /// Serialized under this short key rather than the property name. The C# name can change
        /// freely, but changing the key string would stop JSON written with the old key from
        /// binding to this property.
        /// </summary>
        [JsonProperty("SNDM")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SystemNutrientDryMatter")]
        public int? SystemNutrientDryMatterId
        {
            get { return _systemNutrientDryMatterId; }
            set
            {
                // Uses lifted int? equality: null == null is true, so writing null over null
                // returns early. Writing 5 over 5 also raises nothing, while writing 7 over 5
                // falls through to store and notify.
                if (value == _systemNutrientDryMatterId) return;
                _systemNutrientDryMatterId = value;
                // The resolved property has no setter, so this notification is its only change
                // signal. The names are plain strings here, so renaming either property means
                // updating these strings by hand.
                NotifyOfPropertyChange("SystemNutrientDryMatter");
                NotifyOfPropertyChange("SystemNutrientDryMatterId");
            }
        }

        /// <summary>
        /// Calls GetListObject with the current id on every read, so it always reflects the latest
        /// id. Every resolved property in this class passes true as the second argument.
        /// </summary>
        [JsonIgnore]
        public ListNutrient SystemNutrientDryMatter => GetListObject<ListNutrient>(SystemNutrientDryMatterId, true);

        #endregion


        #region SystemNutrientMoistureId

        /// <summary>
        /// Moisture follows the same pattern as dry matter: the nullable id is the only stored
        /// piece, and the ListNutrient below is derived from it.
        /// </summary>
        private int? _systemNutrientMoistureId;

        [JsonProperty("SNM")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SystemNutrientMoisture")]
        public int? SystemNutrientMoistureId
        {
            get { return _systemNutrientMoistureId; }
            set
            {
                // Equal values, including both null, end the setter here, so repeated writes
                // during loading or binding raise no events.
                if (value == _systemNutrientMoistureId) return;
                _systemNutrientMoistureId = value;
                NotifyOfPropertyChange("SystemNutrientMoisture");
                NotifyOfPropertyChange("SystemNutrientMoistureId");
            }
        }

        /// <summary>
        /// Dry matter, moisture and density all resolve to ListNutrient. The three settings are
        /// told apart only by which id each reads.
        /// </summary>
        [JsonIgnore]
        public ListNutrient SystemNutrientMoisture => GetListObject<ListNutrient>(SystemNutrientMoistureId, true);

        #endregion

        #region SystemNutrientDensityId

        /// <summary>
        /// Density id; null leaves the resolved SystemNutrientDensity to whatever GetListObject
        /// yields for a null id.
        /// </summary>
        private int? _systemNutrientDensityId;

        [JsonProperty("SND")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SystemNutrientDensity")]
        public int? SystemNutrientDensityId
        {
            get { return _systemNutrientDensityId; }
            set
            {
                if (value == _systemNutrientDensityId) return;
                _systemNutrientDensityId = value;
                // Notifies the resolved property before the id, the same order used by every
                // setter in the class.
                NotifyOfPropertyChange("SystemNutrientDensity");
                NotifyOfPropertyChange("SystemNutrientDensityId");
            }
        }

        [JsonIgnore]
        public ListNutrient SystemNutrientDensity => GetListObject<ListNutrient>(SystemNutrientDensityId, true);

        #endregion
        #region BaseUnitWeight

        /// <summary>
        /// The weight, currency and other base units each store their own ListUnit id, and nothing
        /// in this class links the three to one another.
        /// </summary>
        private int? _baseUnitWeightId;

        [JsonProperty("BUW")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_BaseUnitWeight")]
        public int? BaseUnitWeightId
        {
            get { return _baseUnitWeightId; }
            set
            {
                // Example: changing the id from null to 3 stores 3 and raises BaseUnitWeight, then
                // BaseUnitWeightId. A second write of 3 stops at this check.
                if (value == _baseUnitWeightId) return;
                _baseUnitWeightId = value;
                NotifyOfPropertyChange("BaseUnitWeight");
                NotifyOfPropertyChange("BaseUnitWeightId");
            }
        }

        /// <summary>
        /// Because it is recomputed from the id on each read, it returns the new unit as soon as
        /// the setter above has raised its notifications.
        /// </summary>
        [JsonIgnore]
        public ListUnit BaseUnitWeight => GetListObject<ListUnit>(BaseUnitWeightId, true);

        #endregion
        #region BaseUnitCurrency

        /// <summary>
        /// Currency base unit id, also resolved through ListUnit.
        /// </summary>
        private int? _baseUnitCurrencyId;

        [JsonProperty("BUC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_BaseUnitCurrency")]
        public int? BaseUnitCurrencyId
        {
            get { return _baseUnitCurrencyId; }
            set
            {
                // Only a real change reaches the notifications, so observers of BaseUnitCurrency
                // are not refreshed by same-value writes.
                if (value == _baseUnitCurrencyId) return;
                _baseUnitCurrencyId = value;
                NotifyOfPropertyChange("BaseUnitCurrency");
                NotifyOfPropertyChange("BaseUnitCurrencyId");
            }
        }

        [JsonIgnore]
        public ListUnit BaseUnitCurrency => GetListObject<ListUnit>(BaseUnitCurrencyId, true);

        #endregion
        #region BaseUnitOther

        /// <summary>
        /// Id of the remaining base unit, stored independently of the weight and currency ids.
        /// </summary>
        private int? _baseUnitOtherId;

        [JsonProperty("BUO")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_BaseUnitOther")]
        public int? BaseUnitOtherId
        {
            get { return _baseUnitOtherId; }
            set
            {
                if (value == _baseUnitOtherId) return;
                _baseUnitOtherId = value;
                NotifyOfPropertyChange("BaseUnitOther");
                NotifyOfPropertyChange("BaseUnitOtherId");
            }
        }

        /// <summary>
        /// Resolves the third ListUnit setting; like the others it is left out of JSON and has no
        /// setter.
        /// </summary>
        [JsonIgnore]
        public ListUnit BaseUnitOther => GetListObject<ListUnit>(BaseUnitOtherId, true);

        #endregion
        #region DefaultUserSettingsProfile

        /// <summary>
        /// Id of the default profile, resolved below as ListUserSettingsProfile; null means this
        /// record selects no default profile.
        /// </summary>
        private int? defaultUserSettingsProfileId;
        [JsonProperty("DUSP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_DefaultUserSettingsProfile")]
        public int? DefaultUserSettingsProfileId
        {
            get { return defaultUserSettingsProfileId; }
            set
            {
                // Reassigning the current profile id is a no-op, so no profile-change notification
                // is raised.
                if (value == defaultUserSettingsProfileId) return;
                defaultUserSettingsProfileId = value;
                NotifyOfPropertyChange("DefaultUserSettingsProfile");
                NotifyOfPropertyChange("DefaultUserSettingsProfileId");
            }
        }

        /// <summary>
        /// ListUserSettingsProfile is resolved only by this property in the class.
        /// </summary>
        [JsonIgnore]
        public ListUserSettingsProfile DefaultUserSettingsProfile => GetListObject<ListUserSettingsProfile>(DefaultUserSettingsProfileId, true);

        #endregion
        #region ReferenceExternalConstraint

        /// <summary>
        /// Id of the reference constraint; the resolved property below is the only setting here of
        /// type ListExternalConstraint.
        /// </summary>
        private int? _referenceExternalConstraintId;

        [JsonProperty("REC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_ReferenceExternalConstraint")]
        public int? ReferenceExternalConstraintId
        {
            get { return _referenceExternalConstraintId; }
            set
            {
                if (value == _referenceExternalConstraintId) return;
                _referenceExternalConstraintId = value;
                NotifyOfPropertyChange("ReferenceExternalConstraint");
                NotifyOfPropertyChange("ReferenceExternalConstraintId");
            }
        }

        [JsonIgnore]
        public ListExternalConstraint ReferenceExternalConstraint => GetListObject<ListExternalConstraint>(ReferenceExternalConstraintId, true);

        #endregion
        #region OCIX

        /// <summary>
        /// This backing field's name does not match its property's name. The JSON key, field token
        /// and notified names follow the property instead, so match each of them to the property,
        /// not to the field.
        /// </summary>
        private int? _ocixIngredientCrossReferenceId;

        /// <summary>
        /// The key string is what binds stored JSON; the field token's wording differs from the
        /// property name and is passed to the attribute exactly as written.
        /// </summary>
        [JsonProperty("AIC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTixIngredientCrossReference")]
        public int? OpteinicsIngredientCrossReferenceId
        {
            get { return _ocixIngredientCrossReferenceId; }
            set
            {
                if (value == _ocixIngredientCrossReferenceId) return;
                _ocixIngredientCrossReferenceId = value;
                NotifyOfPropertyChange("OpteinicsIngredientCrossReference");
                NotifyOfPropertyChange("OpteinicsIngredientCrossReferenceId");
            }
        }

        /// <summary>
        /// This is one of many cross-reference settings that all resolve to
        /// ListCrossReferenceTable. Each reads only its own id, so changing one never affects the
        /// others.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable OpteinicsIngredientCrossReference => GetListObject<ListCrossReferenceTable>(OpteinicsIngredientCrossReferenceId, true);

        #endregion
        #region OCUS

        /// <summary>
        /// Unit system id for this group, resolved below through ListUnit like the base units.
        /// </summary>
        private int? _ocixUnitSystemId;

        [JsonProperty("AUS")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTixUnitSystem")]
        public int? OpteinicsUnitSystemId
        {
            get { return _ocixUnitSystemId; }
            set
            {
                if (value == _ocixUnitSystemId) return;
                _ocixUnitSystemId = value;
                NotifyOfPropertyChange("OpteinicsUnitSystem");
                NotifyOfPropertyChange("OpteinicsUnitSystemId");
            }
        }

        /// <summary>
        /// Shares ListUnit with the base unit settings, but it is stored under its own id and JSON
        /// key.
        /// </summary>
        [JsonIgnore]
        public ListUnit OpteinicsUnitSystem => GetListObject<ListUnit>(OpteinicsUnitSystemId, true);

        #endregion
        #region OIP

        /// <summary>
        /// Cross-reference id for input parameters in this group.
        /// </summary>
        private int? _ocixInputParameterId;

        [JsonProperty("AIP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTix_InputParameterCrossReference")]
        public int? OpteinicsInputParameterCrossReferenceId
        {
            get { return _ocixInputParameterId; }
            set
            {
                // Same guard as elsewhere: only a differing id, with null counted as a value,
                // reaches the store and the two notifications.
                if (value == _ocixInputParameterId) return;
                _ocixInputParameterId = value;
                NotifyOfPropertyChange("OpteinicsInputParameterCrossReference");
                NotifyOfPropertyChange("OpteinicsInputParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable OpteinicsInputParameterCrossReference => GetListObject<ListCrossReferenceTable>(OpteinicsInputParameterCrossReferenceId, true);

        #endregion
        #region OIP

        /// <summary>
        /// Cross-reference id for recipe ration parameters, kept separate from the input parameter
        /// id above.
        /// </summary>
        private int? _ocixRecipeRationParameterId;

        [JsonProperty("AFP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTix_RecipeRationParameterCrossReference")]
        public int? OpteinicsRecipeRationParameterCrossReferenceId
        {
            get { return _ocixRecipeRationParameterId; }
            set
            {
                if (value == _ocixRecipeRationParameterId) return;
                _ocixRecipeRationParameterId = value;
                NotifyOfPropertyChange("OpteinicsRecipeRationParameterCrossReference");
                NotifyOfPropertyChange("OpteinicsRecipeRationParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable OpteinicsRecipeRationParameterCrossReference => GetListObject<ListCrossReferenceTable>(OpteinicsRecipeRationParameterCrossReferenceId, true);

        #endregion

        #region OLPC

        /// <summary>
        /// Cross-reference id for life cycle stage parameters; compare it with the plain parameter
        /// setting that follows.
        /// </summary>
        private int? _ocixLifeCycleStageParameterId;

        [JsonProperty("ALPC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTix_LifeCycleStageParameterCrossReference")]
        public int? OpteinicsLifeCycleStageParameterCrossReferenceId
        {
            get { return _ocixLifeCycleStageParameterId; }
            set
            {
                if (value == _ocixLifeCycleStageParameterId) return;
                _ocixLifeCycleStageParameterId = value;
                NotifyOfPropertyChange("OpteinicsLifeCycleStageParameterCrossReference");
                NotifyOfPropertyChange("OpteinicsLifeCycleStageParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable OpteinicsLifeCycleStageParameterCrossReference => GetListObject<ListCrossReferenceTable>(OpteinicsLifeCycleStageParameterCrossReferenceId, true);

        #endregion

        #region OLP

        /// <summary>
        /// Although the field's name mentions a cross reference, it backs the plain parameter id
        /// below. That id resolves to ListParameter and is separate from the cross-reference
        /// setting above.
        /// </summary>
        private int? _ocixLifeCycleStageParameterCrossReferenceId;

        [JsonProperty("ALP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTix_LifeCycleStageParameter")]
        public int? OpteinicsLifeCycleStageParameterId
        {
            get { return _ocixLifeCycleStageParameterCrossReferenceId; }
            set
            {
                if (value == _ocixLifeCycleStageParameterCrossReferenceId) return;
                _ocixLifeCycleStageParameterCrossReferenceId = value;
                NotifyOfPropertyChange("OpteinicsLifeCycleStageParameter");
                NotifyOfPropertyChange("OpteinicsLifeCycleStageParameterId");
            }
        }

        /// <summary>
        /// This is the only setting that resolves through ListParameter.
        /// </summary>
        [JsonIgnore]
        public ListParameter OpteinicsLifeCycleStageParameter => GetListObject<ListParameter>(OpteinicsLifeCycleStageParameterId, true);

        #endregion
        #region ORP

        /// <summary>
        /// Cross-reference id for result parameters; it completes the input, recipe ration, life
        /// cycle stage and result set for this group.
        /// </summary>
        private int? _ocixResultParameterId;

        [JsonProperty("ARP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalveTix_ResultParameterCrossReference")]
        public int? OpteinicsResultParameterCrossReferenceId
        {
            get { return _ocixResultParameterId; }
            set
            {
                if (value == _ocixResultParameterId) return;
                _ocixResultParameterId = value;
                NotifyOfPropertyChange("OpteinicsResultParameterCrossReference");
                NotifyOfPropertyChange("OpteinicsResultParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable OpteinicsResultParameterCrossReference => GetListObject<ListCrossReferenceTable>(OpteinicsResultParameterCrossReferenceId, true);

        #endregion
        #region SICX

        /// <summary>
        /// The next block of settings repeats the cross-reference and unit system pattern for
        /// another group, each under its own JSON key.
        /// </summary>
        private int? _sicxIngredientCrossReferenceId;

        [JsonProperty("SIC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SustellIngredientCrossReference")]
        public int? SustellIngredientCrossReferenceId
        {
            get { return _sicxIngredientCrossReferenceId; }
            set
            {
                if (value == _sicxIngredientCrossReferenceId) return;
                _sicxIngredientCrossReferenceId = value;
                NotifyOfPropertyChange("SustellIngredientCrossReference");
                NotifyOfPropertyChange("SustellIngredientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellIngredientCrossReference => GetListObject<ListCrossReferenceTable>(SustellIngredientCrossReferenceId, true);

        #endregion
        #region SICX

        /// <summary>
        /// Origin cross-reference id, resolved through ListCrossReferenceTable.
        /// </summary>
        private int? _sicxOriginCrossReferenceId;

        [JsonProperty("SOC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SustellOriginCrossReference")]
        public int? SustellOriginCrossReferenceId
        {
            get { return _sicxOriginCrossReferenceId; }
            set
            {
                if (value == _sicxOriginCrossReferenceId) return;
                _sicxOriginCrossReferenceId = value;
                NotifyOfPropertyChange("SustellOriginCrossReference");
                NotifyOfPropertyChange("SustellOriginCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellOriginCrossReference => GetListObject<ListCrossReferenceTable>(SustellOriginCrossReferenceId, true);

        #endregion
        #region SICX

        /// <summary>
        /// Animal type cross-reference id; nothing else in the class reads it.
        /// </summary>
        private int? _sicxAnimalTypeCrossReferenceId;

        [JsonProperty("SAT")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SustellAnimalTypeCrossReference")]
        public int? SustellAnimalTypeCrossReferenceId
        {
            get { return _sicxAnimalTypeCrossReferenceId; }
            set
            {
                if (value == _sicxAnimalTypeCrossReferenceId) return;
                _sicxAnimalTypeCrossReferenceId = value;
                NotifyOfPropertyChange("SustellAnimalTypeCrossReference");
                NotifyOfPropertyChange("SustellAnimalTypeCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellAnimalTypeCrossReference => GetListObject<ListCrossReferenceTable>(SustellAnimalTypeCrossReferenceId, true);

        #endregion

        #region SOCX

        /// <summary>
        /// Unit system id for this group, resolved through ListUnit like the earlier group's unit
        /// system.
        /// </summary>
        private int? _socxUnitSystemId;

        [JsonProperty("SUS")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_SustellUnitSystem")]
        public int? SustellUnitSystemId
        {
            get { return _socxUnitSystemId; }
            set
            {
                if (value == _socxUnitSystemId) return;
                _socxUnitSystemId = value;
                NotifyOfPropertyChange("SustellUnitSystem");
                NotifyOfPropertyChange("SustellUnitSystemId");
            }
        }

        [JsonIgnore]
        public ListUnit SustellUnitSystem => GetListObject<ListUnit>(SustellUnitSystemId, true);

        #endregion
        #region SICX

        /// <summary>
        /// Input parameter cross-reference id for this group.
        /// </summary>
        private int? _sicxInputParameterCrossReferenceId;

        [JsonProperty("SIP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_Sustell_InputParameterCrossReference")]
        public int? SustellInputParameterCrossReferenceId
        {
            get { return _sicxInputParameterCrossReferenceId; }
            set
            {
                if (value == _sicxInputParameterCrossReferenceId) return;
                _sicxInputParameterCrossReferenceId = value;
                NotifyOfPropertyChange("SustellInputParameterCrossReference");
                NotifyOfPropertyChange("SustellInputParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellInputParameterCrossReference => GetListObject<ListCrossReferenceTable>(SustellInputParameterCrossReferenceId, true);

        #endregion
        #region SICX

        /// <summary>
        /// Result parameter cross-reference id for this group.
        /// </summary>
        private int? _sicxResultParameterCrossReferenceId;

        [JsonProperty("SRP")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_Sustell_ResultParameterCrossReference")]
        public int? SustellResultParameterCrossReferenceId
        {
            get { return _sicxResultParameterCrossReferenceId; }
            set
            {
                if (value == _sicxResultParameterCrossReferenceId) return;
                _sicxResultParameterCrossReferenceId = value;
                NotifyOfPropertyChange("SustellResultParameterCrossReference");
                NotifyOfPropertyChange("SustellResultParameterCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellResultParameterCrossReference => GetListObject<ListCrossReferenceTable>(SustellResultParameterCrossReferenceId, true);

        #endregion
        #region SICX

        /// <summary>
        /// Nutrient cross-reference id, stored under its own JSON key like the other cross
        /// references.
        /// </summary>
        private int? _sicxNutrientCrossReferenceId;

        [JsonProperty("SNC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_Sustell_NutrientCrossReference")]
        public int? SustellNutrientCrossReferenceId
        {
            get { return _sicxNutrientCrossReferenceId; }
            set
            {
                if (value == _sicxNutrientCrossReferenceId) return;
                _sicxNutrientCrossReferenceId = value;
                NotifyOfPropertyChange("SustellNutrientCrossReference");
                NotifyOfPropertyChange("SustellNutrientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SustellNutrientCrossReference => GetListObject<ListCrossReferenceTable>(SustellNutrientCrossReferenceId, true);

        #endregion
        #region MyFeedPrintIngredientCrossReference

        /// <summary>
        /// The following block holds ingredient, origin, site, input nutrient and result nutrient
        /// cross-reference ids, plus a unit system id, for a further group.
        /// </summary>
        private int? _myFeedPrintIngredientCrossReferenceId;
        [JsonProperty("MIC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintIngredientCrossReference")]
        public int? MyFeedPrintIngredientCrossReferenceId
        {
            get { return _myFeedPrintIngredientCrossReferenceId; }
            set
            {
                if (value == _myFeedPrintIngredientCrossReferenceId) return;
                _myFeedPrintIngredientCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintIngredientCrossReference");
                NotifyOfPropertyChange("MyFeedPrintIngredientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintIngredientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintIngredientCrossReferenceId, true);

        #endregion

        #region MyFeedPrintOriginCrossReference

        /// <summary>
        /// Origin cross-reference id for this group.
        /// </summary>
        private int? _myFeedPrintOriginCrossReferenceId;
        [JsonProperty("MOC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintOriginCrossReference")]
        public int? MyFeedPrintOriginCrossReferenceId
        {
            get { return _myFeedPrintOriginCrossReferenceId; }
            set
            {
                if (value == _myFeedPrintOriginCrossReferenceId) return;
                _myFeedPrintOriginCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintOriginCrossReference");
                NotifyOfPropertyChange("MyFeedPrintOriginCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintOriginCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintOriginCrossReferenceId, true);

        #endregion

        #region MyFeedPrintSiteCrossReference

        /// <summary>
        /// Site cross-reference id; this group is the only one in the class with a site setting.
        /// </summary>
        private int? _myFeedPrintSiteCrossReferenceId;
        [JsonProperty("MSC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintSiteCrossReference")]
        public int? MyFeedPrintSiteCrossReferenceId
        {
            get { return _myFeedPrintSiteCrossReferenceId; }
            set
            {
                if (value == _myFeedPrintSiteCrossReferenceId) return;
                _myFeedPrintSiteCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintSiteCrossReference");
                NotifyOfPropertyChange("MyFeedPrintSiteCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintSiteCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintSiteCrossReferenceId, true);

        #endregion

        #region MyFeedPrintInputNutrientCrossReference

        /// <summary>
        /// Input nutrient cross-reference id; its result-side counterpart follows.
        /// </summary>
        private int? _myFeedPrintInputNutrientCrossReferenceId;
        [JsonProperty("MINC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintInputNutrientCrossReference")]
        public int? MyFeedPrintInputNutrientCrossReferenceId
        {
            get { return _myFeedPrintInputNutrientCrossReferenceId; }
            set
            {
                if (value == _myFeedPrintInputNutrientCrossReferenceId) return;
                _myFeedPrintInputNutrientCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintInputNutrientCrossReference");
                NotifyOfPropertyChange("MyFeedPrintInputNutrientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintInputNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintInputNutrientCrossReferenceId, true);

        #endregion

        #region MyFeedPrintResultNutrientCrossReference

        /// <summary>
        /// Result nutrient cross-reference id, paired with the input nutrient id above.
        /// </summary>
        private int? _myFeedPrintResultNutrientCrossReferenceId;
        [JsonProperty("MRNC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintResultNutrientCrossReference")]
        public int? MyFeedPrintResultNutrientCrossReferenceId
        {
            get { return _myFeedPrintResultNutrientCrossReferenceId; }
            set
            {
                if (value == _myFeedPrintResultNutrientCrossReferenceId) return;
                _myFeedPrintResultNutrientCrossReferenceId = value;
                NotifyOfPropertyChange("MyFeedPrintResultNutrientCrossReference");
                NotifyOfPropertyChange("MyFeedPrintResultNutrientCrossReferenceId");
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintResultNutrientCrossReference => GetListObject<ListCrossReferenceTable>(MyFeedPrintResultNutrientCrossReferenceId, true);

        #endregion
        #region MyFeedPrintUnitSystem

        /// <summary>
        /// Unit system id for this group.
        /// </summary>
        private int? _myFeedPrintUnitSystemId;
        [JsonProperty("MUS")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_MyFeedPrintUnitSystem")]
        public int? MyFeedPrintUnitSystemId
        {
            get { return _myFeedPrintUnitSystemId; }
            set
            {
                if (value == _myFeedPrintUnitSystemId) return;
                _myFeedPrintUnitSystemId = value;
                NotifyOfPropertyChange("MyFeedPrintUnitSystem");
                NotifyOfPropertyChange("MyFeedPrintUnitSystemId");
            }
        }

        /// <summary>
        /// Resolves through ListCrossReferenceTable, not ListUnit, so this id is looked up as a
        /// cross-reference table and callers get that type back.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable MyFeedPrintUnitSystem => GetListObject<ListCrossReferenceTable>(MyFeedPrintUnitSystemId, true);

        #endregion
        #region KeyUserEmailAddress

        /// <summary>
        /// Stores an integer id, not text; the property below resolves it to a ListUser.
        /// </summary>
        private int? _keyUserEmailAddressId;
        [JsonProperty("UEA")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_KeyUserEmailAddress")]
        public int? KeyUserEmailAddressId
        {
            get { return _keyUserEmailAddressId; }
            set
            {
                if (value == _keyUserEmailAddressId) return;
                _keyUserEmailAddressId = value;
                NotifyOfPropertyChange("KeyUserEmailAddress");
                NotifyOfPropertyChange("KeyUserEmailAddressId");
            }
        }

        /// <summary>
        /// The resolved value is a ListUser object rather than a string, so callers must read any
        /// address from that object.
        /// </summary>
        [JsonIgnore]
        public ListUser KeyUserEmailAddress => GetListObject<ListUser>(KeyUserEmailAddressId, true);

        #endregion

        #region CalculateIngredientOutputLanguageId

        /// <summary>
        /// Id of the output language for ingredient calculation, resolved below as
        /// ListDataLanguage.
        /// </summary>
        private int? _calculateIngredientOutputLanguageId;
        [JsonProperty("CIOL")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalculateIngredientOutputLanguage")]
        public int? CalculateIngredientOutputLanguageId
        {
            get { return _calculateIngredientOutputLanguageId; }
            set
            {
                if (value == _calculateIngredientOutputLanguageId) return;
                _calculateIngredientOutputLanguageId = value;
                NotifyOfPropertyChange("CalculateIngredientOutputLanguage");
                NotifyOfPropertyChange("CalculateIngredientOutputLanguageId");
            }
        }

        /// <summary>
        /// ListDataLanguage is resolved only by this property in the class.
        /// </summary>
        [JsonIgnore]
        public ListDataLanguage CalculateIngredientOutputLanguage => GetListObject<ListDataLanguage>(CalculateIngredientOutputLanguageId, true);

        #endregion

        #region CalculateIngredientOutputUnitSystem

        /// <summary>
        /// Output unit system id, resolved through ListUnitSystem rather than ListUnit.
        /// </summary>
        private int? _calculateIngredientOutputUnitSystemId;
        [JsonProperty("CIOU")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalculateIngredientOutputUnitSystem")]
        public int? CalculateIngredientOutputUnitSystemId
        {
            get { return _calculateIngredientOutputUnitSystemId; }
            set
            {
                if (value == _calculateIngredientOutputUnitSystemId) return;
                _calculateIngredientOutputUnitSystemId = value;
                NotifyOfPropertyChange("CalculateIngredientOutputUnitSystem");
                NotifyOfPropertyChange("CalculateIngredientOutputUnitSystemId");
            }
        }

        /// <summary>
        /// This is the only setting of type ListUnitSystem; the other unit system settings use
        /// ListUnit or ListCrossReferenceTable.
        /// </summary>
        [JsonIgnore]
        public ListUnitSystem CalculateIngredientOutputUnitSystem => GetListObject<ListUnitSystem>(CalculateIngredientOutputUnitSystemId, true);

        #endregion
        #region ImportSamplesDefaultConfigurationId

        /// <summary>
        /// Id of the default import configuration, resolved below as ListConfiguration.
        /// </summary>
        private int? _importSamplesDefaultConfigurationId;

        [JsonProperty("ISDC")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_ApplicationSetting_CalculateIngredientOutputUnitSystem")]
        public int? ImportSamplesDefaultConfigurationId
        {
            get { return _importSamplesDefaultConfigurationId; }
            set
            {
                if (value == _importSamplesDefaultConfigurationId) return;
                _importSamplesDefaultConfigurationId = value;
                // From here on the notified names use nameof, so the compiler checks them and a
                // rename carries over. The resolved property is still notified first.
                NotifyOfPropertyChange(nameof(ImportSamplesDefaultConfiguration));
                NotifyOfPropertyChange(nameof(ImportSamplesDefaultConfigurationId));
            }
        }

        [JsonIgnore]
        public ListConfiguration ImportSamplesDefaultConfiguration => GetListObject<ListConfiguration>(ImportSamplesDefaultConfigurationId, true);

        #endregion

        #region DefaultProductTagFolder

        /// <summary>
        /// Id of the default tag folder, resolved through ListFolder.
        /// </summary>
        private int? _defaultProductTagFolderId;

        /// <summary>
        /// Declared before its id property here. Since it is excluded from JSON, this order changes
        /// neither what is serialized nor how the notifications work.
        /// </summary>
        [JsonIgnore]
        public ListFolder DefaultProductTagFolder => GetListObject<ListFolder>(DefaultProductTagFolderId, true);

        [JsonProperty("DPTF")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_DefaultTagFolder")]
        public int? DefaultProductTagFolderId
        {
            get { return _defaultProductTagFolderId; }
            set
            {
                // A repeated id, including null over null, returns without touching the field or
                // raising events.
                if (value == _defaultProductTagFolderId) return;
                _defaultProductTagFolderId = value;
                NotifyOfPropertyChange(nameof(DefaultProductTagFolder));
                NotifyOfPropertyChange(nameof(DefaultProductTagFolderId));
            }
        }

        #endregion

        #region RecipeAuditTrailNutrientSelectionTableId

        /// <summary>
        /// Id of the nutrient selection table used by the recipe audit trail setting.
        /// </summary>
        private int? _recipeAuditTrailNutrientSelectionTableId;
        
        [JsonProperty("RANST")]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_NutrientSelectionTable")]
        public int? RecipeAuditTrailNutrientSelectionTableId
        {
            // The expression-bodied getter behaves exactly like the block getters above.
            get => _recipeAuditTrailNutrientSelectionTableId;
            set
            {
                if (value == _recipeAuditTrailNutrientSelectionTableId) return;
                _recipeAuditTrailNutrientSelectionTableId = value;
                NotifyOfPropertyChange(nameof(RecipeAuditTrailNutrientSelectionTable));
                NotifyOfPropertyChange(nameof(RecipeAuditTrailNutrientSelectionTableId));
            }
        }

        /// <summary>
        /// Resolves through ListNutrientSelectionTable on every read, using the id last stored by
        /// the setter above.
        /// </summary>
        [JsonIgnore]
        public ListNutrientSelectionTable RecipeAuditTrailNutrientSelectionTable => GetListObject<ListNutrientSelectionTable>(RecipeAuditTrailNutrientSelectionTableId, true);

        #endregion
    }
}
