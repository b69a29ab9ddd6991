/*
 * Records a swing deviation for one material, identified by an id and a type name that must be the
 * name of the ingredient, recipe or product-master domain type. The id and name form the domain
 * key, and from them the typed id, the domain type and the material's list object are computed on
 * every read. Each setter announces every property derived from what it changes, so listeners hear
 * about the typed id, list object and key along with the raw field.
 */
using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    public class SwingMaterialDeviation : BlobValue, IHasSwingDeviation, IHasDomainKey
    {
        private string _materialTypeName;
        private int _materialId;
        private SwingDeviation _swingDeviation;

        [JsonProperty("MId")]
        [DatabaseField]
        [DomainKeyField(1)]
        public int MaterialId
        {
            get
            {
                return this._materialId;
            }
            set
            {
                if (this._materialId != value)
                {
                    this._materialId = value;
                    // The id does not affect MaterialType, so only the typed id, list object and
                    // key are announced with it.
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("ListObject");
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialId");
                }
            }
        }
        
        [DomainKeyField(2)]
        [JsonProperty("MTN")]
        [DatabaseField]
        public string MaterialTypeName
        {
            get
            {
                return this._materialTypeName;
            }
            set
            {
                // Ordinal comparison: a name differing only in letter case counts as a change.
                if (!string.Equals(this._materialTypeName, value, StringComparison.Ordinal))
                {
                    this._materialTypeName = value;
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("MaterialType");
                    this.NotifyOfPropertyChange("ListObject");
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialTypeName");


                    // Accepted names are the Name values of the Ingredient, Recipe and
                    // ProductMaster domain types, compared with default string equality, which is
                    // ordinal like the guard above.
                    Ensure.That(new NorrorelDomainType[] { BestmixDomainType.Ingredient, BestmixDomainType.Recipe, BestmixDomainType.ProductMaster }.Select(x => x.Name).Contains(this._materialTypeName), "");
                }
            }
        }

        [JsonProperty("SD")]
        [DatabaseField]
        public SwingDeviation SwingDeviation
        {
            get
            {
                return this._swingDeviation;
            }
            set
            {
                if (!object.Equals(this._swingDeviation, value))
                {
                    this._swingDeviation = value;
                    this.NotifyOfPropertyChange("SwingDeviation");
                }
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                return NorrorelTypedId.Create(this.MaterialTypeName, this.MaterialId);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get
            {
                // Resolves the domain type from the stored name on each read.
                return NorrorelDomainType.GetByName(this.MaterialTypeName);
            }
        }

        [JsonIgnore]
        public Norrorel.Framework.ListObjects.IListObject ListObject
        {
            get
            {
                // Chains the type lookup into GetListObject, so the list object type comes from
                // the material's domain type and the id from MaterialId.
                return this.GetListObject(this.MaterialType.ListObjectType, this.MaterialId);
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Matches the key that SwingMaterialDeviationCollection.Find builds from an id and
                // a type name.
                return OverwritableObject.CreateDomainKey((object)this.MaterialId, (object)this.MaterialTypeName);
            }
        }
    }
}
