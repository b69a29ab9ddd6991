/*
 * Provides a base domain entity and helpers for stamping audit data. The entity is keyed by Id,
 * and an Id of 0 marks it as new. Its property setters ignore unchanged values and pass the names
 * of dependent derived properties to NotifyOfPropertyChange, so display, image and error views
 * stay current. Display texts are built from the mapped domain type's translated name plus the Id.
 * Validation state lives in a NorrorelFieldErrors collection read through the indexer and IsValid,
 * and a single entity-level error is held as a token name. SetAuditData runs before saving and
 * uses Id to decide whether creation fields are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Norrorel.Framework.DomainObjects
{
    public static class DomainObjectExtensions
    {
        /// <summary>
        /// use this method to set AuditData on saving a DomainObject.
        /// </summary>
        /// <param name="objWithAuditFields"></param>
        /// <param name="username"></param>
        /// <param name="excludeCreatedOnIfFilled"></param>
        public static T SetAuditData<T>(this T objWithAuditFields, string username, bool excludeCreatedOnIfFilled = false) where T: IHasId, IHasAuditFields
        {
            // An Id of 0 means the object was never saved, so only then are the creation fields
            // written. For saved objects only the modified fields change.
            if (objWithAuditFields.Id == 0)
            {
                // With excludeCreatedOnIfFilled true, a CreatedOn already set to anything other
                // than DateTime.MinValue is kept. CreatedBy is still overwritten for every new
                // object.
                if(!excludeCreatedOnIfFilled || objWithAuditFields.CreatedOn == DateTime.MinValue)
                    objWithAuditFields.CreatedOn = NorrorelDateTime.UtcNow;
                objWithAuditFields.CreatedBy = username;
            }
            // Modified fields are stamped for new and saved objects alike. The same object is
            // returned so the call can be chained.
            SetModifiedFields(objWithAuditFields, username);
            return objWithAuditFields;
        }

        //use this method when a child object is modified, but we not need to create a new objects
        public static void SetModifiedFields(this IHasAuditFields obj, string username)
        {
            // The clock is read once so that ModifiedOn and RowModifiedOn receive the identical
            // value.
            var now = NorrorelDateTime.UtcNow;
            obj.ModifiedOn = now;
            obj.ModifiedBy = username;
            // RowModifiedOn is only updated on types that also implement IHasRowModifiedOn. Other
            // types get just ModifiedOn and ModifiedBy.
            if (obj is IHasRowModifiedOn hasRowModifiedOn)
            {
                hasRowModifiedOn.RowModifiedOn = now;
            }
        }

    }

    public abstract class DomainObject : OverwritableObjectWithListObjects, IDomainObject, IHasSecurityKey
    {
        [UsedImplicitly]
        protected DomainObject()
        {
        }

        [JsonIgnore]
        public abstract string DomainKey { get; }

        [JsonIgnore]
        public abstract string SecurityKey { get; }

        private string _originalJson;
        [JsonIgnore]
        public string OriginalJson
        {
            get => _originalJson;
            set
            {
                // An ordinal comparison means a value differing only in case still counts as a
                // change and is stored.
                if (string.Equals(_originalJson, value, StringComparison.Ordinal)) return;
                _originalJson = value;
                NotifyOfPropertyChange(nameof(OriginalJson));
            }
        }

        #region Id
        private int _id;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public virtual int Id
        {
            get { return _id; }
            set
            {
                if (_id == value) return;
                // Display texts, IsNew/IsNotNew and DebugValue are all computed from Id, so each
                // is notified when Id changes.
                _id = value;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(DisplayToken));
                NotifyOfPropertyChange(nameof(DisplayTokenWithEntityState));
                NotifyOfPropertyChange(nameof(IsNew));
                NotifyOfPropertyChange(nameof(IsNotNew));
                NotifyOfPropertyChange(nameof(DebugValue));
                NotifyOfPropertyChange(nameof(Id));
            }
        }
        #endregion

        private string _ts;
        [ProtectedField]
        [NonDatabaseField]
        public string Ts
        {
            get { return _ts; }
            set
            {
                if (string.Equals(_ts, value, StringComparison.Ordinal)) return;
                _ts = value;
                // DebugValue embeds Ts, so it is notified as well.
                NotifyOfPropertyChange(nameof(DebugValue));
                NotifyOfPropertyChange(nameof(Ts));
            }
        }


        #region CreatedBy
        private string _createdBy;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_CreatedBy")]
        public virtual string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                if (string.Equals(_createdBy, value, StringComparison.Ordinal)) return;
                _createdBy = value;
                NotifyOfPropertyChange(nameof(CreatedBy));
            }
        }

        [ProtectedField]
        [AlwaysAvailableField]
        [NonDatabaseField] 
        [JsonIgnore]
        [OverviewField(98)]
        [LookupEditField(98)]
        [FieldToken("Field_CreatedBy")]
        public virtual string CreatedByUserName { get; }
        #endregion

        #region CreatedOn
        private DateTime _createdOn;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public virtual DateTime CreatedOn
        {
            get { return _createdOn; }
            set
            {
                if (DateTime.Equals(_createdOn, value)) return;
                _createdOn = value;
                // CreatedOnLocalTime is derived from CreatedOn, so it must be refreshed whenever
                // CreatedOn changes.
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
                NotifyOfPropertyChange(nameof(CreatedOn));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_CreatedOn")]
        [OverviewField(99)]
        [LookupEditField(99)]
        public virtual DateTime CreatedOnLocalTime { get { return this.ToLocalDateTimeSecure(CreatedOn); } }
        #endregion

        #region ModifiedBy
        private string _modifiedBy;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_ModifiedBy")]
        public virtual string ModifiedBy
        {
            get { return _modifiedBy; }
            set
            {
                if (string.Equals(_modifiedBy, value, StringComparison.Ordinal)) return;
                _modifiedBy = value;
                NotifyOfPropertyChange(nameof(ModifiedBy));
            }
        }

        [ProtectedField]
        [AlwaysAvailableField]
        [NonDatabaseField]
        [JsonIgnore]
        [OverviewField(96)]
        [LookupEditField(96)]
        [FieldToken("Field_ModifiedBy")]
        public virtual string ModifiedByUserName { get; }
        #endregion

        #region ModifiedOn
        private DateTime _modifiedOn;
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        public virtual DateTime ModifiedOn
        {
            get { return _modifiedOn; }
            set
            {
                if (DateTime.Equals(_modifiedOn, value)) return;
                _modifiedOn = value;
                // ModifiedOnLocalTime is derived from ModifiedOn and is notified alongside it.
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
                NotifyOfPropertyChange(nameof(ModifiedOn));
            }
        }

        [JsonIgnore]
        [FieldToken("Field_ModifiedOn")]
        [OverviewField(97)]
        [LookupEditField(97)]
        public virtual DateTime ModifiedOnLocalTime { get { return this.ToLocalDateTimeSecure(ModifiedOn); } }
        #endregion
        
        #region Extra fields for App repositories
        private int _workingCopyId;
        [NonDatabaseField]
        [ProtectedField]
        public virtual int WorkingCopyId
        {
            get => _workingCopyId;
            set
            {
                if (_workingCopyId == value) return;
                _workingCopyId = value;
                // HasWorkingCopy depends only on this value, where 0 means none.
                NotifyOfPropertyChange(nameof(HasWorkingCopy));
                NotifyOfPropertyChange(nameof(WorkingCopyId));
            }
        }

        [JsonIgnore]
        public bool HasWorkingCopy => WorkingCopyId != default(int);

        private List<string> _fieldsToSave;
        public List<string> FieldsToSave
        {
            get => _fieldsToSave;
            set
            {
                // List<string> has no value equality, so Equals compares references here.
                // Assigning a new list with the same contents still counts as a change.
                if (Equals(_fieldsToSave, value)) return;
                _fieldsToSave = value;
                NotifyOfPropertyChange("FieldsToSave");
            }
        }
        #endregion

        public virtual NorrorelDomainType GetMappedDomainType()
        {
            return NorrorelDomainType.GetByType(GetType());
        }

        public NorrorelTypedId GetTypedId()
        {
            // Pairs the mapped domain type with Id. An unsaved object therefore produces a typed
            // id carrying 0.
            return NorrorelTypedId.Create(GetMappedDomainType(), Id);
        }

        /// <summary>
        /// Unsaved objects show the "new entity" token filled with the type name. Saved ones show
        /// "TypeName:Id", for example "Order:42" for a type translated as Order with Id 42.
        /// </summary>
        [JsonIgnore]
        public virtual string DisplayValue =>
            IsNew
                ? (string) NorrorelTranslateToken.EntityNewToken.WithParams(GetMappedDomainType().TranslateToken.TokenTranslatedValue)
                : $"{GetMappedDomainType().TranslateToken.TokenTranslatedValue}:{Id}";

        [JsonIgnore]
        public NorrorelTranslateToken DisplayToken => DisplayValue.AsToken();

        public override string ToString()
        {
            try
            {
                // DisplayValue depends on the domain type lookup and translations. If building it
                // throws any exception, ToString falls back to DebugValue, which only uses local
                // fields.
                return DisplayValue;
            }
            catch (Exception)
            {
                return DebugValue;
            }
        }

        public int CompareTo(object obj)
        {
            // The other object's Id is passed as a nullable int. When obj is not an IDomainObject,
            // the argument is null, and int.CompareTo reports this object as greater.
            return Id.CompareTo((obj as IDomainObject)?.Id);
        }

        /// <summary>
        /// The image is resolved by falling back in order: an explicit override, then the
        /// sub-type's image, then the domain type's image, and finally NorrorelImage.NotSet.
        /// </summary>
        [JsonIgnore]
        public virtual NorrorelImage Image =>
            OverrideImage ??
            (this as IHasDomainSubType)?.DomainSubType?.Image ??
            NorrorelDomainType.GetByType(GetType())?.Image ?? NorrorelImage.NotSet;

        private string _overrideImageName;
        public string OverrideImageName
        {
            get => _overrideImageName;
            set
            {
                if (string.Equals(_overrideImageName, value, StringComparison.Ordinal)) return;
                _overrideImageName = value;
                // OverrideImage and Image are both derived from this name, so both are notified.
                NotifyOfPropertyChange(nameof(OverrideImage));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(OverrideImageName));
            }
        }

        [JsonIgnore]
        public NorrorelImage OverrideImage
        {
            // Only the name is stored, and the image is looked up by that name on each read.
            get => NorrorelImage.GetByName(OverrideImageName);
            set
            {
                if (Equals(OverrideImage, value)) return;
                // Routes through OverrideImageName, which performs the storage and its own
                // notifications. A null image clears the name.
                OverrideImageName = value?.Name;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(OverrideImage));
            }
        }

        [JsonIgnore]
        public bool IsNew => Id == 0;

        [JsonIgnore]
        public bool IsNotNew => Id != 0;

        [JsonIgnore]
        public virtual string DebugValue => $"Id:{Id}, Type:{GetType().Name}, DebugId:{DebugObjectId}, Timestamp:{Ts}";

        /// <summary>
        /// A null FieldErrors collection counts as zero errors, so the object is then reported as
        /// valid.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsValid => (FieldErrors?.Count ?? 0) == 0;

        /// <summary>
        /// method to deep copy for cross caching the object.
        /// </summary>
        /// <returns></returns>
        public virtual IListObject ConvertToListObject()
        {
            // The copy is made by serializing to JSON and deserializing into the type's
            // ListObjectType. Properties marked JsonIgnore are therefore not carried over, and the
            // result is null if the deserialized object is not an IListObject.
            var type = NorrorelDomainType.GetByType(GetType()).ListObjectType;
            return this.ToJson().FromJson(type) as IListObject;
        }

        private bool _isDummy;
        [ProtectedField]
        [DoNotSendToClient]
        public bool IsDummy
        {
            get => _isDummy;
            set
            {
                if (_isDummy == value) return;
                _isDummy = value;
                NotifyOfPropertyChange(nameof(IsDummy));
            }
        }

        private IRelatedData _relatedData;

        [JsonIgnore]
        [ProtectedField]
        public IRelatedData RelatedData
        {
            get => _relatedData;
            set
            {
                if (Equals(_relatedData, value)) return;
                _relatedData = value;
                NotifyOfPropertyChange(nameof(RelatedData));
            }
        }

        public virtual T CloneWithoutRelatedData<T>()
            where T : class, IDomainObject
        {
            // RelatedData is detached before cloning so the clone does not carry it, then
            // reattached so this object keeps its reference.
            var relatedData = RelatedData;
            RelatedData = null;
            var clone = NorrorelCloner.Clone<T>((T)(object)this, false);
            RelatedData = relatedData;
            return clone;
        }

        public virtual void InitializeAllFields() { }


        #region IHasDisplayValue

        public string ToDisplay(MultiLanguageText multi)
        {
            // Null, empty or whitespace-only text is replaced by the translated "no description"
            // token.
            return string.IsNullOrWhiteSpace(multi?.Text) ? NorrorelTranslateToken.NoDescription.TokenTranslatedValue : multi.Text;
        }

        #endregion

        #region IDataErrorInfo
        /// <summary>
        /// Starts as an empty collection, so a fresh object has no field errors and IsValid is
        /// true.
        /// </summary>
        private NorrorelFieldErrors _fieldErrors = new NorrorelFieldErrors();
        public NorrorelFieldErrors FieldErrors
        {
            get => _fieldErrors;
            set
            {
                if (Equals(_fieldErrors, value)) return;
                _fieldErrors = value;
                NotifyOfPropertyChange(nameof(IsValid));
                NotifyOfPropertyChange(nameof(FieldErrors));
            }
        }

        [JsonIgnore]
        public string this[string columnName] => (string) FieldErrors.GetError(columnName)?.ToTranslateToken();
        #endregion

        #region INorrorelErrorInfo
        [JsonIgnore]
        [Browsable(false)]
        public string Error => (ErrorTokenName == null || ErrorTokenName == NorrorelTranslateToken.Empty.TokenName) ? string.Empty : NorrorelTranslateToken.GetOrCreateToken(ErrorTokenName, false, null)?.TokenTranslatedValue;

        private string _errorTokenName;
        [Browsable(false)]
        public string ErrorTokenName
        {
            get => _errorTokenName;
            set
            {
                if (string.Equals(_errorTokenName, value, StringComparison.Ordinal)) return;
                _errorTokenName = value;
                // Error and HasEntityError are both computed from the token name and are notified
                // with it.
                NotifyOfPropertyChange(nameof(Error));
                NotifyOfPropertyChange(nameof(HasEntityError));
                NotifyOfPropertyChange(nameof(ErrorTokenName));
            }
        }

        [Browsable(false)]
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores only the token's name. Passing null clears the entity error.
            ErrorTokenName = message?.TokenName;
        }

        [Browsable(false)]
        [JsonIgnore]
        public bool HasEntityError => !string.IsNullOrWhiteSpace(ErrorTokenName);
        #endregion

        /// <summary>
        /// Prefixes DisplayValue with the "new entity" or "existing entity" token, chosen by IsNew
        /// and filled with the translated type name, joined by " - ".
        /// </summary>
        [JsonIgnore]
        public virtual NorrorelTranslateToken DisplayTokenWithEntityState =>
            IsNew
                ? (NorrorelTranslateToken.EntityNewToken.WithParams(GetMappedDomainType().TranslateToken.TokenTranslatedValue).TokenTranslatedValue + " - " + DisplayValue).AsToken()
                : (NorrorelTranslateToken.EntityExistingToken.WithParams(GetMappedDomainType().TranslateToken.TokenTranslatedValue).TokenTranslatedValue + " - " + DisplayValue).AsToken();
    }
}
