/*
 * Holds one material's cost-sensitivity settings as a blob value: a material id, a material type
 * name and a concentrate flag, with optional cost and price figures. The three identifying
 * properties form DomainKey in the order of their DomainKeyField attributes, so the same material
 * gives two distinct entries when IsConcentrate differs. Each setter returns early on an unchanged
 * value and otherwise notifies the property and each computed member derived from it. The computed
 * members are marked JsonIgnore and rebuilt from the stored fields on every read.
 */
using System;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;

using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class SensitivityMaterial : BlobValue, IHasCostSensitivity, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId
    {
        /// <summary>
        /// Recomputed on each read from Id, MaterialTypeName and IsConcentrate and never
        /// serialized, so it always reflects the current field values.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => OverwritableObject.CreateDomainKey(this.Id, this.MaterialTypeName, this.IsConcentrate);

        public SensitivityMaterial()
        {
        }

        /// <summary>
        /// Sets id and type name through SetMaterial, then the concentrate flag; each assignment
        /// goes through its property setter and so raises notifications.
        /// </summary>
        public SensitivityMaterial(int id, string materialTypeName, bool isConcentrate)
        {
            this.SetMaterial(id, materialTypeName);
            this.IsConcentrate = isConcentrate;
        }

        /// <summary>
        /// Assigns both parts of the material identity in one call; notifications still fire per
        /// property, and only for a property whose value actually changes.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            this.Id = id;
            this.MaterialTypeName = materialTypeName;
        }

        private int id;

        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty(PropertyName = "Id")]
        public int Id
        {
            get => this.id;
            set
            {
                // Returning on an equal value suppresses redundant notifications, so assigning 5
                // over 5 raises nothing.
                if (this.id == value)
                {
                    return;
                }
                this.id = value;
                // DomainKey and MaterialTypedId are built from Id, so listeners are told about
                // them before the property itself.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(MaterialTypedId));
                this.NotifyOfPropertyChange();
            }
        }

        private string materialTypeName;

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty(PropertyName = "MTN")]
        public string MaterialTypeName
        {
            get => this.materialTypeName;
            set
            {
                // The static string.Equals compares ordinally and case-sensitively, so a change of
                // letter case alone counts as a change; two nulls compare equal.
                if (string.Equals(this.materialTypeName, value))
                {
                    return;
                }
                this.materialTypeName = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(MaterialTypedId));
                // IsRecipe, IsProduct and IsProductMaster are classified from the type name, so
                // any of them can change whenever it does.
                this.NotifyOfPropertyChange(nameof(IsRecipe));
                this.NotifyOfPropertyChange(nameof(IsProduct));
                this.NotifyOfPropertyChange(nameof(IsProductMaster));

                this.NotifyOfPropertyChange();
            }
        }

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty(PropertyName = "C")]
        public bool IsConcentrate
        {
            get => this.isConcentrate;
            set
            {
                if (this.isConcentrate == value)
                {
                    return;
                }
                this.isConcentrate = value;
                // IsConcentrate is the third key part, so DomainKey must be re-announced with it.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        /// <summary>
        /// Combines type name and id into a typed id; not stored, and re-evaluated on every read.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.MaterialTypeName, this.Id);

        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(this.MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(this.MaterialTypeName);

        [JsonIgnore]
        public bool IsProductMaster => DomainTypeHelper.IsProductMaster(this.MaterialTypeName);

        private bool isConcentrate;
        private double? costUnit;

        /// <summary>
        /// The JSON property names define the stored blob format; renaming one leaves previously
        /// stored values unmapped when deserialized.
        /// </summary>
        [JsonProperty(PropertyName = "CU")]
        [DatabaseField]
        public double? CostUnit
        {
            get => this.costUnit;
            set
            {
                // Nullable.Equals treats two nulls as equal and compares the values otherwise, so
                // clearing an already empty cost raises no notification.
                if (Nullable.Equals(this.costUnit, value))
                {
                    return;
                }
                this.costUnit = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? costFrom;

        [JsonProperty(PropertyName = "CF")]
        [DatabaseField]
        public double? CostFrom
        {
            get => this.costFrom;
            set
            {
                if (Nullable.Equals(this.costFrom, value))
                {
                    return;
                }
                this.costFrom = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? costTill;

        [JsonProperty(PropertyName = "CT")]
        [DatabaseField]
        public double? CostTill
        {
            get => this.costTill;
            set
            {
                if (Nullable.Equals(this.costTill, value))
                {
                    return;
                }
                this.costTill = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? lowerPrice;

        [JsonProperty(PropertyName = "LP")]
        [DatabaseField]
        public double? LowerPrice
        {
            get => this.lowerPrice;
            set
            {
                if (Nullable.Equals(this.lowerPrice, value))
                {
                    return;
                }
                this.lowerPrice = value;
                this.NotifyOfPropertyChange();
            }
        }

        private double? upperPrice;

        [JsonProperty(PropertyName = "UP")]
        [DatabaseField]
        public double? UpperPrice
        {
            get => this.upperPrice;
            set
            {
                if (Nullable.Equals(this.upperPrice, value))
                {
                    return;
                }
                this.upperPrice = value;
                this.NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// NewPercentage is not checked by SensitivityMaterialCollection.WithoutEmpty, so an entry
        /// whose only non-null figure is this one is dropped there.
        /// </summary>
        private double? newPercentage;

        [JsonProperty(PropertyName = "NP")]
        [DatabaseField]
        public double? NewPercentage
        {
            get => this.newPercentage;
            set
            {
                if (Nullable.Equals(this.newPercentage, value))
                {
                    return;
                }
                this.newPercentage = value;
                this.NotifyOfPropertyChange();
            }
        }
    }
}
