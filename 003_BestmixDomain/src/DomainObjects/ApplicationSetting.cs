/*
 * Represents one application setting identified by its Key, whose value is stored as JSON text in
 * SerializedValue together with the name of its data type. Value decodes that text according to
 * DataTypeName. For blob-typed settings it decodes into the blob class named by the key's
 * ApplicationSettingKey and caches the result in BlobValue, so later reads return the same object.
 * Writing Value serialises it back. VisualValue and SerializedVisualValue form a parallel pair
 * that works the same way but without a cache. Changing Key or DataTypeName notifies the
 * properties that are derived from it.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Serialization;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
    public class ApplicationSetting : DomainObject, IApplicationSetting, ITypedValue, IHasDataType, IHasCustomBlobReferences
    {
        private string _key;
        private string _serializedvalue;
        private string _datatypename;
        private object _blobvalue;
        private string _serializedvisualvalue;
        

        #region public properties
        
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Key); }
        }

        /// <summary>
        /// Delegates to OverwritableObject.CreateDomainKey. CreatedByUserName and
        /// ModifiedByUserName also use it to build the key for their user lookups.
        /// </summary>
        public static string CreateDomainKey(string key)
        {
            return OverwritableObject.CreateDomainKey(key);
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // Every instance reports the framework's no-security key; a setting is not bound to a
            // folder.
            get { return Norrorel.Framework.Constants.SECURITYKEYNONE; }
        }

        [DomainKeyField(1)]
        [DatabaseField]
        [AlwaysAvailableField]

        public string Key
        {
            get { return _key; }
            set
            {
                // Case-insensitive, so changing "abc" to "ABC" counts as no change and the new
                // text is not stored.
                if (string.Equals(_key, value, StringComparison.InvariantCultureIgnoreCase)) return;
                _key = value;

                // Notifies everything derived from the key: the domain key, and the resolved
                // ApplicationSettingKey, which supplies the blob type that Value and VisualValue
                // decode into. It also notifies the display text.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("ApplicationSettingKey");
                this.NotifyOfPropertyChange("Value");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("VisualValue");
                this.NotifyOfPropertyChange("Key");
            }
        }

        public ApplicationSetting()
        {
            // For a blob-typed setting without a value, this creates an instance of the key's
            // BlobDataType through its parameterless constructor. Assigning it through Value also
            // writes its JSON into SerializedValue and caches it in BlobValue.
            if (DataTypeName == NorrorelDataType.BlobObject.Name && Value == null)
            {
                Value = Activator.CreateInstance(ApplicationSettingKey.BlobDataType);
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        [RefMapId(154)]

        public string SerializedValue
        {
            get { return _serializedvalue; }
            set
            {
                // This is compared with case, so JSON that differs only in letter case counts
                // as changed and is stored.
                if (string.Equals(_serializedvalue, value, StringComparison.Ordinal)) return;

                _serializedvalue = value;

                this.NotifyOfPropertyChange("Value");
                this.NotifyOfPropertyChange("SerializedValue");
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public string DataTypeName
        {
            get { return _datatypename; }
            set
            {
                // Compared without regard to case, like Key.
                if (string.Equals(_datatypename, value, StringComparison.InvariantCultureIgnoreCase)) return;

                _datatypename = value;

                // The type name decides how both Value and VisualValue are decoded, so both are
                // notified.
                this.NotifyOfPropertyChange("Value");
                this.NotifyOfPropertyChange("DataType");
                this.NotifyOfPropertyChange("VisualValue");
                            
                this.NotifyOfPropertyChange("DataTypeName");
            }
        }

        [JsonIgnore]
        [RefMapId(154)]
        public object Value
        {
            get
            {
                // A non-blob value is decoded afresh on every read. A null SerializedValue yields
                // null without any parsing.
                if (DataTypeName != NorrorelDataType.BlobObject.Name)
                {
                    var serializedvalue = SerializedValue;
                    return serializedvalue == null ? null : serializedvalue.FromJson(DataType);
                }
                else
                {
                    // Once BlobValue is set, it is returned directly and SerializedValue is not
                    // read. The first read decodes with the key's BlobDataType and stores the
                    // result, so callers who edit the returned object are editing the cached
                    // instance.
                    var blobvalue = BlobValue;
                    if (blobvalue == null)
                    {
                        var serializedvalue = SerializedValue;
                        blobvalue = serializedvalue == null ? null : serializedvalue.FromJson(DataType, ApplicationSettingKey.BlobDataType);
                        BlobValue = blobvalue;
                    }
                    return blobvalue;
                }
            }
            set
            {
                // Compared against the decoded current value, so assigning an equal value causes
                // no serialisation.
                if (Equals(Value, value)) return;
                if (DataTypeName == NorrorelDataType.BlobObject.Name)
                {

                    // Blob values serialise only database fields and drop empty blob values. The
                    // object itself is kept in BlobValue, so the next read returns it without
                    // re-parsing.
                    SerializedValue = value?.ToJson(NorrorelJsonSettings
                        .OnlyDatabaseFieldsAndFilterEmptyBlobValues);
                    BlobValue = value;
                }
                else
                {
                    // A null value stores null text.
                    SerializedValue = value?.ToJson();
                }

                this.NotifyOfPropertyChange("Value");
            }
        }        

        [JsonIgnore]
        public object BlobValue
        {
            get { return _blobvalue; }
            set
            {
                if (Equals(_blobvalue, value)) return;

                _blobvalue = value;

                // Value reads from this cache, so it is notified too.
                this.NotifyOfPropertyChange("Value");
                this.NotifyOfPropertyChange("BlobValue");
            }
        }       

        /// <summary>
        /// Resolved from the stored name on each access.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

        [JsonIgnore]
        public NorrorelApplicationSettingKey ApplicationSettingKey => NorrorelApplicationSettingKey.GetByName(Key);

        [JsonIgnore]
        public object VisualValue
        {
            get
            {
                // Works like Value but without any cache: every read parses SerializedVisualValue
                // again.
                if (DataTypeName != NorrorelDataType.BlobObject.Name)
                {
                    var serializedvisualvalue = SerializedVisualValue;
                    return serializedvisualvalue == null ? null : serializedvisualvalue.FromJson(DataType);
                }
                else
                {
                    var serializedvisualvalue = SerializedVisualValue;
                    return serializedvisualvalue == null ? null : serializedvisualvalue.FromJson(DataType, NorrorelApplicationSettingKey.GetByName(Key).BlobDataType);
                }
            }
            set
            {
                if (Equals(VisualValue, value)) return;
                // Uses the same serialisation choice as Value: blob types use the filtered
                // settings, and other types use the default JSON.
                SerializedVisualValue = DataTypeName == NorrorelDataType.BlobObject.Name ? value?.ToJson(NorrorelJsonSettings.OnlyDatabaseFieldsAndFilterEmptyBlobValues) : value?.ToJson();
                this.NotifyOfPropertyChange("VisualValue");
            }
        }

        /// <summary>
        /// Not marked as a database field, unlike SerializedValue, and compared case-insensitively.
        /// </summary>
        [AlwaysAvailableField]
        public string SerializedVisualValue
        {
            get { return _serializedvisualvalue; }
            set
            {
                if (string.Equals(_serializedvisualvalue, value, StringComparison.InvariantCultureIgnoreCase)) return;

                _serializedvisualvalue = value;

                this.NotifyOfPropertyChange("VisualValue");
                this.NotifyOfPropertyChange("SerializedVisualValue");
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // Shows the key's translation token, not the setting's value.
            get { return ApplicationSettingKey.TranslateToken; }
        }
        
        /// <summary>
        /// A new set is built on each access, so changes to a returned set are not kept. It names
        /// six template domain types, and lookups use the default case-sensitive string comparison.
        /// </summary>
        [JsonIgnore]
        public static HashSet<string> PossibleDomainTypesReferencedByBlobSettings => new HashSet<string>
        {
            "CustomerTemplate", "RationTemplate", "RecipeTemplate", "RationProjectTemplate", "RecipeProjectTemplate", "IngredientTemplate" };
        
        #region abstract methods

        [JsonIgnore]
        public override string CreatedByUserName
        {
            get
            {
                // Resolves CreatedBy to a user list object through its domain key. If no user is
                // found, the raw CreatedBy text is returned instead.
                var user = GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy));
                if (user != null)
                {
                    return user.Name;
                }
                return CreatedBy;
            }
        }

        [JsonIgnore]
        public override string ModifiedByUserName
        {

            get
            {
                // Same lookup and fallback as CreatedByUserName, applied to ModifiedBy.
                var user = GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy));
                if (user != null)
                {
                    return user.Name;
                }
                return ModifiedBy;
            }
        }

        #endregion

        #endregion

        #region interface IHasCustomBlobReferences

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            // Only a Value that implements IBlob can carry references. They are reported under the
            // name "Value" whatever blobFieldName is passed, and any other value yields an empty
            // collection.
            if (Value is IBlob blob)
            {
                return BlobReferenceHelper.GetBlobReferences(blob, "Value");
            }

            return new EntityBlobReferenceCollection();
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Always throws, so a relation recorded by a setting cannot be removed through this
            // entity.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on ApplicationSetting");
        }

        #endregion
    }

}
