// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.Blobs
{
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;

    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.ListObjects;

    using Newtonsoft.Json;

    /// <summary>
    /// Constraint for one nutrient in a lookup table, keyed by three parts: nutrient id, constraint
    /// type name and constraint field name. A change to any of the three notifies DomainKey.
    /// </summary>
    public class LookupTableNutrientConstraint : BlobValue
    {
        #region

        private int nutrientId;

        private string constraintTypeName;

        private string constraintFieldName;

        private int unitId;

        private int numberOfDecimals;

        #endregion

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // Key parts follow the DomainKeyField order 1, 2, 3; the same nutrient with a
                // different type or field gives a separate entry.
                return CreateDomainKey(this.NutrientId, this.ConstraintTypeName, this.ConstraintFieldName);
            }
        }
        
        [DatabaseField]
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        public int NutrientId
        {
            get => this.nutrientId;
            set
            {
                if (this.nutrientId == value)
                {
                    return;
                }

                this.nutrientId = value;
                this.NotifyOfPropertyChange(() => this.DomainKey);
                // Nutrient is resolved from NutrientId on read, so its notification goes with each
                // id change.
                this.NotifyOfPropertyChange(() => this.Nutrient);
                this.NotifyOfPropertyChange(() => this.NutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get
            {
                // Resolved from NutrientId on every read; nothing is cached.
                return this.GetListObject<ListNutrient>(this.NutrientId);
            }
        }

        [DatabaseField]
        [DomainKeyField(2)]
        [JsonProperty("T")]
        public string ConstraintTypeName
        {
            get => this.constraintTypeName;
            set
            {
                if (string.Equals(this.constraintTypeName, value))
                {
                    return;
                }

                // The name is the stored form, and ConstraintType is looked up from it, so both
                // DomainKey and ConstraintType are notified here.
                this.constraintTypeName = value;
                this.NotifyOfPropertyChange(() => this.DomainKey);
                this.NotifyOfPropertyChange(() => this.ConstraintType);
                this.NotifyOfPropertyChange(() => this.ConstraintTypeName);
            }
        }

        
        [JsonIgnore]
        public BestmixFormulaNutrientValueType ConstraintType
        {
            // Reads are looked up by name on each access, so only ConstraintTypeName needs storing
            // or serialising.
            get => BestmixFormulaNutrientValueType.GetByName(this.ConstraintTypeName);
            set
            {
                if (Equals(this.ConstraintType, value))
                {
                    return;
                }

                // The write goes through ConstraintTypeName, which updates the key and
                // notifications; passing null stores a null name.
                this.ConstraintTypeName = value?.Name;
                this.NotifyOfPropertyChange(() => this.ConstraintType);
            }
        }
        

        [DatabaseField]
        [DomainKeyField(3)]
        [JsonProperty("V")]
        [EnumNameField("ConstraintField")]
        public string ConstraintFieldName
        {
            get => this.constraintFieldName;
            set
            {
                if (string.Equals(this.constraintFieldName, value))
                {
                    return;
                }

                // As with the type, the name is what is stored; ConstraintField and DomainKey are
                // derived from it and notified here.
                this.constraintFieldName = value;
                this.NotifyOfPropertyChange(() => this.DomainKey);
                this.NotifyOfPropertyChange(() => this.ConstraintField);
                this.NotifyOfPropertyChange(() => this.ConstraintFieldName);
            }
        }


        [JsonIgnore]
        public BestmixNutrientConstraintProperty ConstraintField
        {
            // Looked up by name on each read through BestmixNutrientConstraintProperty.GetByName.
            get => BestmixNutrientConstraintProperty.GetByName(this.ConstraintFieldName);
            set
            {
                if (Equals(this.ConstraintField, value))
                {
                    return;
                }

                // Assigning through ConstraintFieldName keeps the name, the key and both
                // notifications in step; passing null stores a null name.
                this.ConstraintFieldName = value?.Name;
                this.NotifyOfPropertyChange(() => this.ConstraintField);
            }
        }


        
        /// <summary>
        /// Marked NonDatabaseField, unlike the three key fields, and it carries no JsonIgnore
        /// attribute.
        /// </summary>
        [NonDatabaseField]
        public int UnitId
        {
            get => this.unitId;
            set
            {
                if (this.unitId == value)
                {
                    return;
                }

                this.unitId = value;
                // Unit is derived from UnitId, so it is notified first, followed by the id.
                this.NotifyOfPropertyChange(() => this.Unit);
                this.NotifyOfPropertyChange(() => this.UnitId);
            }
        }

        [JsonIgnore]
        public ListUnit Unit
        {
            get
            {
                // Resolved from UnitId on every read.
                return this.GetListObject<ListUnit>(this.UnitId);
            }
        }



        /// <summary>
        /// Marked NonDatabaseField like UnitId; the setter only notifies when the count actually
        /// changes.
        /// </summary>
        [NonDatabaseField]
        public int NumberOfDecimals
        {
            get => this.numberOfDecimals;
            set
            {
                if (this.numberOfDecimals == value)
                {
                    return;
                }

                this.numberOfDecimals = value;
                this.NotifyOfPropertyChange(() => this.NumberOfDecimals);
            }
        }
    }
}
