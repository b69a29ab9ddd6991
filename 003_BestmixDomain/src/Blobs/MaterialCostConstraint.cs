namespace Bestmix.Domain.Blobs
{
    using System;

    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.ListObjects;

    using Bestmix.Domain.DomainObjectInterfaces;

    using Newtonsoft.Json;

    using DatabaseFieldAttribute = Norrorel.Framework.Attributes.DatabaseFieldAttribute;
    using FieldTokenAttribute = Norrorel.Framework.Attributes.FieldTokenAttribute;

    /// <summary>
    /// Represents a Material cost constraint.
    /// </summary>
    public sealed class MaterialCostConstraint : BlobValue, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, ICostConstraint
    {
        #region Fields

        /// <summary>
        /// Together with materialType this forms the domain key, so changing either field changes
        /// the item's identity inside a collection.
        /// </summary>
        private int materialId;

        private string materialType;

        /// <summary>
        /// Each real bound has a visual twin; only the real bounds are database fields and count
        /// towards IsNotEmptyOrDefault.
        /// </summary>
        private double? deviationMinimum;

        private double? visualDeviationMinimum;

        private double? deviationMaximum;

        private double? visualDeviationMaximum;

        private double? maximalCostMinimum;

        private double? visualMaximalCostMinimum;

        private double? maximalCostMaximum;

        private double? visualMaximalCostMaximum;

        private int? currencyId;

        private bool use;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialCostConstraint"/> class.
        /// Simple blob model construction for Json parsing.
        /// </summary>
        public MaterialCostConstraint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialCostConstraint"/> class.
        /// </summary>
        /// <param name="materialId">
        /// The MaterialId value.
        /// </param>
        /// <param name="materialTypeName">
        /// The MaterialType.Name value.
        /// </param>
        public MaterialCostConstraint(int materialId, string materialTypeName)
        {
            // Going through the setters raises change notifications even during construction.
            this.MaterialId = materialId;
            this.MaterialTypeName = materialTypeName;
            // A new constraint made from a material starts switched on, while the parameterless
            // constructor used for JSON leaves Use false until the payload sets it.
            this.Use = true;
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.MaterialId, this.MaterialTypeName);

        /// <summary>
        /// Gets or sets the material id.
        /// </summary>
        [DomainKeyField(1)]
        [DatabaseField, ProtectedField]
        [JsonProperty("MId")]
        public int MaterialId
        {
            get => this.materialId;

            set
            {
                // Equal values return early so no change notifications are raised for a no-op
                // assignment.
                if (this.materialId == value)
                {
                    return;
                }

                this.materialId = value;
                // Every member derived from the material id is notified, including the explicit
                // IHasId.Id under its full interface name, so bindings on any of them refresh.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasId.Id");
                this.NotifyOfPropertyChange("MaterialId");
            }
        }

        /// <summary>
        /// Gets or sets the material type string value.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [DatabaseField, ProtectedField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get =>
            this.materialType;

            set
            {
                // Ordinal comparison: a change in letter case counts as a new type name and a new
                // domain key.
                if (string.Equals(this.materialType, value))
                {
                    return;
                }

                this.materialType = value;
                // MaterialType, Material and MaterialTypedId are all computed from this name, so
                // each is notified when it changes.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("MaterialType");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Gets the material type enumeration value.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(this.MaterialTypeName);

        /// <summary>
        /// Gets the material typed id value.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.MaterialTypeName, this.MaterialId);

        /// <summary>
        /// Gets the material list object.
        /// </summary>
        [JsonIgnore]
        public IListObject Material => this.GetListObject(this.MaterialType.ListObjectType, this.MaterialId);

        /// <summary>
        /// Only the four database-backed limits count: the entry is empty while none of them has a
        /// value.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmptyOrDefault => DeviationMinimum.HasValue || DeviationMaximum.HasValue || MaximalCostMinimum.HasValue || MaximalCostMaximum.HasValue;

        /// <summary>
        /// Gets or sets the minimum value for the deviation constraint.
        /// </summary>
        [JsonProperty("DMin")]
        [DatabaseField]
        public double? DeviationMinimum
        {
            get => this.deviationMinimum;

            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different,
                // so clearing a bound is reported as a change.
                if (Nullable.Equals(this.deviationMinimum, value))
                {
                    return;
                }

                this.deviationMinimum = value;
                // Setting a real bound can change whether this constraint survives WithoutEmpty,
                // hence the extra notification.
                this.NotifyOfPropertyChange("IsNotEmptyOrDefault");
                this.NotifyOfPropertyChange("DeviationMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the minimum visual value for the deviation constraint.
        /// </summary>
        [JsonProperty("VDMin")]
        public double? VisualDeviationMinimum
        {
            get => this.visualDeviationMinimum;

            set
            {
                // Visual values only notify themselves; they do not affect emptiness.
                if (Nullable.Equals(this.visualDeviationMinimum, value))
                {
                    return;
                }

                this.visualDeviationMinimum = value;
                this.NotifyOfPropertyChange("VisualDeviationMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum value for the deviation constraint.
        /// </summary>
        [JsonProperty("DMax")]
        [DatabaseField]
        public double? DeviationMaximum
        {
            get => this.deviationMaximum;

            set
            {
                if (Nullable.Equals(this.deviationMaximum, value))
                {
                    return;
                }

                this.deviationMaximum = value;
                this.NotifyOfPropertyChange("IsNotEmptyOrDefault");
                this.NotifyOfPropertyChange("DeviationMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum visual value for the deviation constraint.
        /// </summary>
        [JsonProperty("VDMax")]
        public double? VisualDeviationMaximum
        {
            get => this.visualDeviationMaximum;

            set
            {
                if (Nullable.Equals(this.visualDeviationMaximum, value))
                {
                    return;
                }

                this.visualDeviationMaximum = value;
                this.NotifyOfPropertyChange("VisualDeviationMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the minimum value for the maximal cost constraint.
        /// </summary>
        [JsonProperty("MCMin")]
        [DatabaseField]
        public double? MaximalCostMinimum
        {
            get => this.maximalCostMinimum;

            set
            {
                if (Nullable.Equals(this.maximalCostMinimum, value))
                {
                    return;
                }

                this.maximalCostMinimum = value;
                this.NotifyOfPropertyChange("IsNotEmptyOrDefault");
                this.NotifyOfPropertyChange("MaximalCostMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the minimum visual value for the maximal cost constraint.
        /// </summary>
        [JsonProperty("VMCMin")]
        public double? VisualMaximalCostMinimum
        {
            get => this.visualMaximalCostMinimum;

            set
            {
                if (Nullable.Equals(this.visualMaximalCostMinimum, value))
                {
                    return;
                }

                this.visualMaximalCostMinimum = value;
                this.NotifyOfPropertyChange("VisualMaximalCostMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum value for the maximal cost constraint.
        /// </summary>
        [JsonProperty("MCMax")]
        [DatabaseField]
        public double? MaximalCostMaximum
        {
            get => this.maximalCostMaximum;

            set
            {
                if (Nullable.Equals(this.maximalCostMaximum, value))
                {
                    return;
                }

                this.maximalCostMaximum = value;
                this.NotifyOfPropertyChange("IsNotEmptyOrDefault");
                this.NotifyOfPropertyChange("MaximalCostMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum visual value for the maximal cost constraint.
        /// </summary>
        [JsonProperty("VMCMax")]
        public double? VisualMaximalCostMaximum
        {
            get => this.visualMaximalCostMaximum;

            set
            {
                if (Nullable.Equals(this.visualMaximalCostMaximum, value))
                {
                    return;
                }

                this.visualMaximalCostMaximum = value;
                this.NotifyOfPropertyChange("VisualMaximalCostMaximum");
            }
        }

        /// <summary>
        /// Gets or sets the currency id value.
        /// </summary>
        [DatabaseField]
        [JsonProperty("C")]
        public int? CurrencyId
        {
            get => this.currencyId;

            set
            {
                // Lifted comparison on int?: null equals null, and null differs from 0.
                if (this.currencyId == value)
                {
                    return;
                }

                this.currencyId = value;
                this.NotifyOfPropertyChange("CurrencyId");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the constraint should be applied
        /// </summary>
        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken("Field_Use")]
        public bool Use
        {
            get => this.use;

            set
            {
                if (this.use == value)
                {
                    return;
                }

                this.use = value;
                this.NotifyOfPropertyChange("Use");
            }
        }

        /// <summary>
        /// Explicit implementation aliases the id onto MaterialId, so both names always hold the
        /// same value.
        /// </summary>
        int IHasId.Id
        {
            get => this.MaterialId;

            set
            {
                if (((IHasId)this).Id == value)
                {
                    return;
                }

                // Setting MaterialId already raises this notification, so it fires twice on a real
                // change.
                this.MaterialId = value;
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasId.Id");
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// Setting id and type one after the other passes through an intermediate key that mixes
        /// the new id with the old type name, and listeners see both notifications.
        /// </summary>
        void IHasSetMaterial.SetMaterial(int id, string materialTypeName)
        {
            this.MaterialId = id;
            this.MaterialTypeName = materialTypeName;
        }

        #endregion
    }
}
