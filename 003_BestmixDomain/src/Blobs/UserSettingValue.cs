/*
 * Stores user settings as string key/value pairs, with the key alone forming the DomainKey. Two
 * collection types hold these pairs. Both drop entries whose key is null or empty in WithoutEmpty,
 * and both pass their base JSON through the Zip extension before it is written to the database.
 * UserSettingValueCollectionData also reports foreign-key references. For each working-dataset key
 * it finds the stored setting, reads the value as a JSON integer, and registers a reference with a
 * SetNull delete action under the given blob field and domain type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class UserSettingValue : BlobValue
    {
        public UserSettingValue()
        {

        }

        /// <summary>
        /// Assigns through the setters, so constructing a value raises the Key and DomainKey
        /// notifications.
        /// </summary>
        public UserSettingValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [JsonPropertyAttribute("K")]
        [DomainKeyField(1)]
        [DatabaseField]
        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                // Ordinal comparison: "Theme" and "theme" are different keys and produce different
                // domain keys.
                if (String.Equals(_Key, value, StringComparison.Ordinal))
                    return;

                _Key = value;
                // DomainKey is derived from Key, so it is notified along with Key.
                this.NotifyOfPropertyChange(() => DomainKey);
                this.NotifyOfPropertyChange(() => Key);
            }
        }
        private string _Key;

        [JsonPropertyAttribute("V")]
        [DatabaseField]
        public string Value
        {
            get { return _Value; }
            set
            {
                // Value has no part in the DomainKey, so changing it notifies only Value.
                if (String.Equals(_Value, value, StringComparison.Ordinal))
                    return;

                _Value = value;
                this.NotifyOfPropertyChange(() => Value);
            }
        }
        private string _Value;

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(Key);
    }

    public class UserSettingValueCollectionControls : BlobValueCollection<UserSettingValue>
    {
        public UserSettingValueCollectionControls()
        {

        }

        public UserSettingValueCollectionControls(IEnumerable<UserSettingValue> coll)
        {
            AddRange(coll);
        }

        public override string ToDbJson()
        {
            // Takes the base JSON and passes it through the Zip extension; the stored form is that
            // result, not the plain JSON.
            return base.ToDbJson().Zip();
        }

        public override BlobValueCollection<UserSettingValue> WithoutEmpty()
        {
            // Only the key is checked. An entry with a key and an empty Value is kept.
            return new UserSettingValueCollectionControls(this.Where(x => !(String.IsNullOrEmpty(x.Key))));
        }
    }

    public class UserSettingValueCollectionData : BlobValueCollection<UserSettingValue>, IHasCustomBlobReferences
    {
        public UserSettingValueCollectionData()
        {

        }

        public UserSettingValueCollectionData(IEnumerable<UserSettingValue> coll)
        {
            AddRange(coll);
        }

        public override BlobValueCollection<UserSettingValue> WithoutEmpty()
        {
            return new UserSettingValueCollectionData(this.Where(x => !(String.IsNullOrEmpty(x.Key))));
        }

        public override string ToDbJson()
        {
            // Same storage handling as the controls collection: the base JSON passes through Zip.
            return base.ToDbJson().Zip();
        }

        /// <summary>
        /// Builds one reference entry for each of 14 working-dataset keys, all under the same blob
        /// field. Seven keys map to the Unit domain type, including the currency keys. The
        /// data-language key comes from the framework enum, not the Bestmix one.
        /// </summary>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection d = new EntityBlobReferenceCollection();

            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Site,
                BestmixWorkingDatasetKey.SiteId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Customer,
                BestmixWorkingDatasetKey.CustomerId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.NutrientSelectionTable,
                BestmixWorkingDatasetKey.NutrientSelectionTableId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.UnitSystem,
                BestmixWorkingDatasetKey.UnitSystemId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.ConsumptionWeightUnitId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.PriceWeightUnitId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.CustomerPriceWeightUnitId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.SitePriceWeightUnitId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.CurrencyId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.SiteCurrencyId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Unit,
                BestmixWorkingDatasetKey.CustomerCurrencyId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.Dimension,
                BestmixWorkingDatasetKey.DimensionId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.DataLanguage,
                Norrorel.Framework.NorrorelEnums.NorrorelWorkingDatasetKey.CurrentDataLanguageId, blobFieldName));
            d.Merge(AddWorkingDataSetReference(BestmixDomainType.ForecastList,
                BestmixWorkingDatasetKey.ForecastListId, blobFieldName));

            return d;
        }

        /// <summary>
        /// Returns a single entry pairing the blob field and domain type with the referenced ids.
        /// The entry is added even when no id is found, with an empty reference collection.
        /// </summary>
        private EntityBlobReferenceCollection AddWorkingDataSetReference(
            NorrorelDomainType domainType, NorrorelWorkingDatasetKey wdskey, string blobFieldName)
        {
            var d = new EntityBlobReferenceCollection();

            var fkReferenceCollection = new ForeignKeyReferenceCollection();

            // The setting's domain key is derived from the working-dataset key, then looked up in
            // this collection. A missing setting gives a null reference through ?. and no
            // exception.
            var keyRef = WorkingDataSet.CreateUserSettingKey(wdskey);
            var reference = this.GetByDomainKey(keyRef)?.Value;

            // The stored value is parsed as JSON. For example, "42" gives 42. A null reference
            // skips parsing and leaves i null.
            int? i = reference?.FromJson<int?>();

            if (i != null)
            {
                // SetNull as the delete action: deleting the referenced record clears the
                // reference instead of blocking the delete.
                fkReferenceCollection.Add(new ForeignKeyReference(i.Value, NorrorelForeignKeyDeleteAction.SetNull));
            }

            d.Add(
                    new FieldWithFkRef(blobFieldName, domainType),
                    fkReferenceCollection);

            return d;
        }

        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            throw new InvalidOperationException();
        }
    }
}
