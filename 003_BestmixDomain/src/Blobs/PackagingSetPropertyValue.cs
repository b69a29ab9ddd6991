/*
 * Tracks one packaging property value inside a packaging set, together with the last saved copy of
 * that value. The state is derived: a set id of 0 means new, a null value means deleted, and a
 * value that differs from the saved copy means dirty. MarkAsDeleted, MarkAsSaved and MarkAsNew
 * move the entry between these states by clearing the value, the saved copy or the set id. The
 * collection's WithoutEmpty drops entries whose value is null.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.ListObjects.Packaging;
using System;
using Norrorel.Framework.Blobs;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Changes in Value, ValueInDb and PackagingSetId each notify the derived state flags that read
    /// them.
    /// </summary>
    public class PackagingSetPropertyValue : ChildDomainObject
    {

        private Int32 _packagingSetId;
        public Int32 PackagingSetId
        {
            get { return _packagingSetId; }
            set
            {
                if (_packagingSetId == value)
                    return;

                _packagingSetId = value;
                NotifyOfPropertyChange(nameof(IsNew));
                NotifyOfPropertyChange(nameof(PackagingSetId));
            }
        }

        [JsonIgnore]
        public override bool IsNew => PackagingSetId == 0;

        [JsonIgnore]
        public override bool IsDeleted => Value == null;

        /// <summary>
        /// The value differs from its saved copy.
        /// </summary>
        [JsonIgnore]
        public override bool IsDirty => !Nullable.Equals(Value, ValueInDb);

        public override void MarkAsDeleted()
        {
            Value = null;
        }

        /// <summary>
        /// Deletion is checked first: a deleted entry gets id 0 and no saved copy, leaving it new
        /// and clean. A dirty entry takes the parent id and its value becomes the saved copy; for
        /// example Value 3.5 with nothing saved and MarkAsSaved(42) gives id 42, ValueInDb 3.5,
        /// clean. A clean entry keeps its current id.
        /// </summary>
        public override void MarkAsSaved(int parentId)
        {
            if (IsDeleted)
            {
                PackagingSetId = 0;
                ValueInDb = null;
            }
            else if (IsDirty)
            {
                PackagingSetId = parentId;
                ValueInDb = Value;
            }
        }

        public override void MarkAsNew()
        {
            // Clean Packaging property
            ValueInDb = null;
            // With the saved copy gone, any non-null value reads as dirty again and gets stored on
            // the next save.
            PackagingSetId = 0;
        }

        private double? _valueInDb;
        /// <summary>
        /// Serialized as "DBV", so the saved copy, and with it the dirty state, lasts through a
        /// JSON round trip.
        /// </summary>
        [JsonProperty("DBV")]
        public double? ValueInDb
        {
            get { return _valueInDb; }
            set
            {
                if (Nullable.Equals(_valueInDb, value))
                    return;

                _valueInDb = value;
                NotifyOfPropertyChange(nameof(IsDirty));
                NotifyOfPropertyChange(nameof(ValueInDb));
            }
        }

        public PackagingSetPropertyValue() : base()
        {

        }

        private Int32 _packagingPropertyId;
        [Norrorel.Framework.Attributes.DomainPropertyAttributes.DomainKeyField(1)]
        [JsonProperty("Id")]
        [DatabaseField]
        public Int32 PackagingPropertyId
        {
            get { return _packagingPropertyId; }
            set
            {
                if (_packagingPropertyId == value)
                    return;

                _packagingPropertyId = value;
                NotifyOfPropertyChange(nameof(PackagingProperty));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(PackagingPropertyId));
            }
        }
        [JsonIgnore]
        public ListPackagingProperty PackagingProperty => GetListObject<ListPackagingProperty>(PackagingPropertyId);
        /// <summary>
        /// Keyed only by property id, so a set holds one value per packaging property.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(PackagingPropertyId);

        private double? _value;
        [JsonProperty("V")]
        [DatabaseField]
        [Norrorel.Framework.Attributes.FieldTokenAttribute("Value")]
        public double? Value
        {
            get { return _value; }
            set
            {
                if (Nullable.Equals(_value, value))
                    return;

                _value = value;
                NotifyOfPropertyChange(nameof(IsDeleted));
                NotifyOfPropertyChange(nameof(IsDirty));
                NotifyOfPropertyChange(nameof(Value));
            }
        }

    }

    public class PackagingSetPropertyValueCollection : BlobValueCollection<PackagingSetPropertyValue>
    {

        public PackagingSetPropertyValueCollection()
            : base()
        {
        }

        public PackagingSetPropertyValueCollection(System.Collections.Generic.IEnumerable<PackagingSetPropertyValue> content)
            : base()
        {
            AddRange(content);
        }

        public override BlobValueCollection<PackagingSetPropertyValue> WithoutEmpty()
        {
            // Null-valued entries are the deleted ones, so this also drops entries marked for
            // deletion.
            return new PackagingSetPropertyValueCollection(this.Where( x => x.Value != null));
        }
    }
}
