/*
 * Describes a parameter table as an ordered list of parameter-id entries, each carrying index,
 * read-only and allow-reference flags. The table reports its parameter ids as blocking references
 * with an intercepting delete action, and refusing removal keeps those references fixed. The index
 * parameter is the first entry flagged IsIndex, or else the first entry. EnsureThereIsAnIndex
 * stores that choice on the entry. AllowReference is worked out from IsIndex and IsReadOnly unless
 * a value has been persisted, so the setters of those flags notify it.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Enums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Blobs
{
    public class ParameterTableData : BlobObject, IHasCustomBlobReferences
    {
        private ParameterTableIdCollection _parameterIds = new ParameterTableIdCollection();
        [DatabaseField]
        [JsonProperty("Parameters")]
        public ParameterTableIdCollection ParameterIds
        {
            get => this._parameterIds;
            set
            {
                // Only replacing the whole collection raises notifications here; adding or
                // removing entries inside the existing collection does not notify
                // ParametersThatArePrintableOnAGraph from this class.
                if (object.Equals(this._parameterIds, value)) return;
                this._parameterIds = value;
                this.NotifyOfPropertyChange("ParametersThatArePrintableOnAGraph");
                this.NotifyOfPropertyChange("ParameterIds");
            }
        }

        [JsonIgnore]
        public IEnumerable<ListParameter> ParametersThatArePrintableOnAGraph
        {
            get
            {
                // Keeps numeric, price, integer and numeric or price field-list parameters and
                // drops the index parameter. Example: entries [5 numeric index, 7 numeric, 9 text]
                // give only 7. The result is turned into a list on each read.
                var indexParameterId = this.GetIndexParameterId();
                return this.ParameterIds.ListObjects.Where(p => (p.DataTypeName == NorrorelDataType.Numeric.Name || p.DataTypeName == NorrorelDataType.Price.Name || p.DataTypeName == NorrorelDataType.NumericInt.Name || p.DataTypeName == NorrorelDataType.NumericFieldList.Name || p.DataTypeName == NorrorelDataType.PriceFieldList.Name) && indexParameterId != p.Id).ToList();
            }
        }

        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            var result = new EntityBlobReferenceCollection();
            // Distinct collapses repeated parameter ids into one reference, and Intercept is the
            // delete action passed along with them.
            result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter,
                this.ParameterIds.EntityIds.Distinct(),
                NorrorelForeignKeyDeleteAction.Intercept));
            return result;
        }

        /// <summary>
        /// Always throws, so these parameter references cannot be removed through this interface.
        /// </summary>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id) => throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on TableData");

        public int? GetIndexParameterId()
        {
            if (!this.ParameterIds.IsNullOrEmpty())
            {
                // Example: [5, 7 flagged IsIndex, 9] gives 7; [5, 9] with no flag gives 5; when
                // IsNullOrEmpty is true the method returns null.
                return this.ParameterIds.FirstOrDefault(x=>x.IsIndex)?.ParameterId ?? this.ParameterIds.First().ParameterId;

            }
            return null;
        }

        public void EnsureThereIsAnIndex()
        {
            if (this.ParameterIds.IsNullOrEmpty()) return;
            if(!this.ParameterIds.Any(x=>x.IsIndex))
            {
                // Flags the same first entry that GetIndexParameterId falls back to, so both
                // agree. Setting AllowReference to false only writes PersistedAllowReference when
                // the effective value is still true, for example when true was persisted before.
                var firstParam = this.ParameterIds.First();
                firstParam.IsIndex = true;
                firstParam.AllowReference = false;
            }
        }
    }

    public class ParameterTableIdCollection : BlobValueCollection<ParameterTableIdValue>
    {
        public ParameterTableIdCollection() { }
        /// <summary>
        /// Keeps entry order and any duplicate ids.
        /// </summary>
        public List<int> EntityIds => this.Select(x => x.ParameterId).ToList();
        public IEnumerable<ListParameter> ListObjects => this.Select(x => x.Parameter);

    }
    public class ParameterTableIdValue : BlobValue
    {

        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.ParameterId);


        private int _parameterId;
        [ProtectedField, DomainKeyField(1), JsonProperty("Id"), RequiredField, DatabaseField, FieldToken("Field_Parameter")]
        public int ParameterId
        {
            get => this._parameterId;
            set
            {
                if (this._parameterId == value) return;
                this._parameterId = value;
                // DomainKey and Parameter are both derived from ParameterId, so they are notified
                // along with it.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Parameter");
                this.NotifyOfPropertyChange("ParameterId");
            }

        }
        private bool _isReadOnly;
        [DatabaseField, JsonProperty("R")]
        public bool IsReadOnly
        {
            get => this._isReadOnly;
            set
            {
                if (this._isReadOnly == value) return;
                this._isReadOnly = value;
                // The AllowReference default reads IsReadOnly.
                this.NotifyOfPropertyChange("AllowReference");
                this.NotifyOfPropertyChange("IsReadOnlyOrIndex");
                this.NotifyOfPropertyChange("IsReadOnly");

            }
        }
        private bool? _allowReference;
        [JsonProperty("Ref"), DatabaseField]
        public bool? PersistedAllowReference
        {
            get => this._allowReference;
            set
            {
                if (this._allowReference == value) return;
                this._allowReference = value;
                this.NotifyOfPropertyChange("AllowReference");
                this.NotifyOfPropertyChange("PersistedAllowReference");
            }

        }

        [JsonIgnore]
        public bool AllowReference
        {

            // Example: with persisted null, IsIndex false and IsReadOnly true, the result is
            // false. With persisted true, the result is true even for an index entry.
            get => this.PersistedAllowReference ?? this.CreateAllowReferenceDefault();
            set
            {
                // Compares the effective value, so assigning the current default while nothing is
                // persisted leaves PersistedAllowReference null, and the value keeps following
                // IsIndex and IsReadOnly.
                if (this.AllowReference == value) return;
                this.PersistedAllowReference = value;
                this.NotifyOfPropertyChange("AllowReference");
            }
        }

        private bool CreateAllowReferenceDefault()
        {
            // An index entry defaults to not allowing references whatever its read-only state.
            if (this.IsIndex) return false;
            return !this.IsReadOnly;
        }


        [JsonIgnore]
        public ListParameter Parameter => this.GetListObject<ListParameter>(this.ParameterId, true);

        private bool _isIndex;
        [JsonProperty("Index"), DatabaseField]
        public bool IsIndex
        {
            get => this._isIndex;
            set
            {
                if (this._isIndex == value) return;
                this._isIndex = value;
                // Changing IsIndex can flip the AllowReference default, so that property is
                // notified here.
                this.NotifyOfPropertyChange("AllowReference");
                this.NotifyOfPropertyChange("IsReadOnlyOrIndex");
                this.NotifyOfPropertyChange("IsIndex");
            }
        }

        [JsonIgnore]
        public bool IsReadOnlyOrIndex => this.IsReadOnly || this.IsIndex;

  
    }
}
