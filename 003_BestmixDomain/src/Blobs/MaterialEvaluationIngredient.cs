/*
 * Holds one material of an evaluation as a blob value, keyed by its material id. Only the id,
 * minimum, maximum and material type name carry the database attribute; the other values are
 * display state filled in from outside. Every setter returns early when the new value equals the
 * stored one, so change notifications fire only on a real change. A changed value also notifies
 * the properties derived from it, such as the security members, which all read through the list
 * object looked up by MaterialId.
 */
namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Enums;

    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.DomainObjectInterfaces;
    using Bestmix.Domain.ListObjects;

    using Newtonsoft.Json;

    using DatabaseFieldAttribute = Norrorel.Framework.Attributes.DatabaseFieldAttribute;

    /// <summary>
    /// Represents a material in a evaluation project.
    /// </summary>
    public class MaterialEvaluationIngredient : BlobValue, IHasId, ISecurityItem, ICanBeBlockedBySecurity
    {
        #region Fields
        /// <summary>
        /// Backing value for both MaterialId and the Id alias; the domain key is built only from
        /// this value.
        /// </summary>
        private int materialId;
        private double? minimum;
        private double? maximum;
        /// <summary>
        /// Name of a BestmixFormulaMaterialConstraintType; MaterialType and TranslatedMaterialType
        /// are both resolved from this string on every read rather than stored.
        /// </summary>
        private string materialTypeName;
        /// <summary>
        /// Caller-supplied list of translated type instances that TranslatedMaterialType searches
        /// by name; it is never filled here and is not serialized.
        /// </summary>
        private List<BestmixFormulaMaterialConstraintType> translatedMaterialTypes;
        private string materialDescription;
        private double? visualDMMaterial;
        private double? visualPriceBeforeStorageLossCorrection;
        private double? visualPriceAfterStorageLossCorrection;
        private double? storageLossVisualValue;
        private double? visualMinimum;
        private double? visualMaximum;
        private string optimizationStatusName;
        private double? visualPriceAdvantage;
        private double? visualIngredientWeight;
        private double? visualPercentageDM;
        private double? visualRelativePrice;
        private double? visualPriceOnDM;
        private double? visualPriceOnPercentDMBeforeStorageLossCorrection;
        private double? visualPriceOnPercentDMAfterStorageLossCorrection;
        /// <summary>
        /// Stays 0 until a caller assigns it; it is excluded from JSON, so it is not restored after
        /// deserialization.
        /// </summary>
        private int storageLossNumberOfDecimalsOnGrid;

        #endregion

        #region Public Properties

        ///<inheritdoc />
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.MaterialId);

        /// <summary>
        /// Gets or sets the MaterialId value.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField, RequiredField]
        [JsonProperty("Id")]
        [DatabaseField]
        public int MaterialId
        {
            get => this.materialId;
            set
            {
                // Assigning the current id is a no-op, so no notification chain is raised.
                if (this.materialId == value)
                {
                    return;
                }

                this.materialId = value;
                // The domain key, the Id alias, the looked-up Ingredient and every permission
                // member derive from the id, so each must be re-read by listeners when it changes.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Id");
                this.NotifyOfPropertyChange("Ingredient");
                this.NotifyOfPropertyChange("BlockedBySecurity");
                this.NotifyOfPropertyChange("Permission");
                this.NotifyOfPropertyChange("HasReadPermission");
                this.NotifyOfPropertyChange("HasUpdatePermission");
                this.NotifyOfPropertyChange("HasDeletePermission");
                this.NotifyOfPropertyChange("MaterialId");
            }
        }

        /// <summary>
        /// Ignored for JSON because MaterialId is already serialized under the name "Id";
        /// serializing both would give two members with the same JSON name.
        /// </summary>
        [JsonIgnore]
        public int Id
        {
            get => this.MaterialId;
            set
            {
                // Comparison goes through the getter, which reads MaterialId, so the alias and the
                // id can never disagree.
                if (this.Id == value)
                {
                    return;
                }

                // Writing through MaterialId means its full notification chain, including
                // DomainKey and the permission members, runs for changes made through the alias as
                // well.
                this.MaterialId = value;
                this.NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// Gets the ListIngredient list object. 
        /// Note: WARNING: the returned list object could be unloaded from the ExtendedCache.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => this.GetListObject<ListIngredient>(this.MaterialId, true);

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        [JsonProperty("Min")]
        [DatabaseField]
        public double? Minimum
        {
            get => this.minimum;

            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as
                // different, so clearing an already empty minimum raises nothing, while setting 0
                // on an empty one does.
                if (Nullable.Equals(this.minimum, value))
                {
                    return;
                }

                this.minimum = value;
                this.NotifyOfPropertyChange("Minimum");
            }
        }

        ///<inheritdoc />
        public double? VisualMinimum
        {
            get => this.visualMinimum;

            set
            {
                if (Nullable.Equals(this.visualMinimum, value))
                {
                    return;
                }

                this.visualMinimum = value;
                this.NotifyOfPropertyChange("VisualMinimum");
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        [JsonProperty("Max")]
        [DatabaseField]
        public double? Maximum
        {
            get => this.maximum;

            set
            {
                // Same null-aware comparison as Minimum, so a maximum that stays null or keeps the
                // same number does not notify.
                if (Nullable.Equals(this.maximum, value))
                {
                    return;
                }

                this.maximum = value;
                this.NotifyOfPropertyChange("Maximum");
            }
        }

        ///<inheritdoc />
        public double? VisualMaximum
        {
            get => this.visualMaximum;

            set
            {
                if (Nullable.Equals(this.visualMaximum, value))
                {
                    return;
                }

                this.visualMaximum = value;
                this.NotifyOfPropertyChange("VisualMaximum");
            }
        }

        ///<inheritdoc />
        [JsonProperty("T")]
        [DatabaseField]
        [EnumNameField(nameof(BestmixFormulaMaterialConstraintType))]
        public string MaterialTypeName
        {
            get => this.materialTypeName;

            set
            {
                if (string.Equals(this.materialTypeName, value))
                {
                    return;
                }

                // MaterialType and TranslatedMaterialType both derive from this name, so each is
                // notified along with the name itself.
                this.materialTypeName = value;
                this.NotifyOfPropertyChange("MaterialType");
                this.NotifyOfPropertyChange("TranslatedMaterialType");
                this.NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        ///<inheritdoc />
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType MaterialType
        {
            // Resolved afresh from the stored name on every read; no enumeration instance is
            // cached here.
            get => BestmixFormulaMaterialConstraintType.GetByName(this.MaterialTypeName);

            set
            {
                // The static Equals is used so that a null current type or a null new value is
                // compared without throwing.
                if (Equals(this.MaterialType, value))
                {
                    return;
                }

                // Only the name is stored; assigning null clears MaterialTypeName through the
                // null-conditional access.
                this.MaterialTypeName = value?.Name;
                this.NotifyOfPropertyChange("MaterialType");
            }
        }

        ///<inheritdoc />
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedMaterialType
        {
            // Returns the list entry whose Name matches MaterialTypeName, or null when no list is
            // assigned or none matches; for example a list holding an entry named "X" and a stored
            // name "X" yields that entry.
            get => this.TranslatedMaterialTypes?.FirstOrDefault(x => x.Name == this.MaterialTypeName);

            set
            {
                // Compares against the entry found in the current list, so assigning the entry
                // already selected is a no-op.
                if (Equals(this.TranslatedMaterialType, value))
                {
                    return;
                }

                // The translated instance is stored only through its name via MaterialType, so
                // setting it changes MaterialTypeName and leaves the list untouched.
                this.MaterialType = value;
                this.NotifyOfPropertyChange("TranslatedMaterialType");
            }
        }

        ///<inheritdoc />
        [JsonIgnore]
        public List<BestmixFormulaMaterialConstraintType> TranslatedMaterialTypes
        {
            get => this.translatedMaterialTypes;

            set
            {
                // List equality here is by reference, so assigning a new list with the same
                // contents still counts as a change and notifies.
                if (Equals(this.translatedMaterialTypes, value))
                {
                    return;
                }

                this.translatedMaterialTypes = value;
                // The translated type is looked up in this list, so replacing the list can change
                // which entry it returns.
                this.NotifyOfPropertyChange("TranslatedMaterialType");
                this.NotifyOfPropertyChange("TranslatedMaterialTypes");
            }
        }

        /// <summary>
        /// Gets or sets the material description.
        /// </summary>
        public string MaterialDescription
        {
            get => this.materialDescription;

            set
            {
                // Ordinal comparison; a null and an empty description count as different values.
                if (string.Equals(this.materialDescription, value))
                {
                    return;
                }

                this.materialDescription = value;
                this.NotifyOfPropertyChange("MaterialDescription");
            }
        }

        ///<inheritdoc />
        public double? VisualDMMaterial
        {
            get => this.visualDMMaterial;

            set
            {
                if (Nullable.Equals(this.visualDMMaterial, value))
                {
                    return;
                }

                this.visualDMMaterial = value;
                this.NotifyOfPropertyChange("VisualDMMaterial");
            }
        }

        ///<inheritdoc />
        public double? VisualPriceBeforeStorageLossCorrection
        {
            get => this.visualPriceBeforeStorageLossCorrection;

            set
            {
                if (Nullable.Equals(this.visualPriceBeforeStorageLossCorrection, value))
                {
                    return;
                }

                this.visualPriceBeforeStorageLossCorrection = value;
                this.NotifyOfPropertyChange("VisualPriceBeforeStorageLossCorrection");
            }
        }

        ///<inheritdoc />
        public double? VisualPriceAfterStorageLossCorrection
        {
            get => this.visualPriceAfterStorageLossCorrection;

            set
            {
                if (Nullable.Equals(this.visualPriceAfterStorageLossCorrection, value))
                {
                    return;
                }

                this.visualPriceAfterStorageLossCorrection = value;
                this.NotifyOfPropertyChange("VisualPriceAfterStorageLossCorrection");
            }
        }

        ///<inheritdoc />
        public double? StorageLossVisualValue
        {
            get => this.storageLossVisualValue;

            set
            {
                // Same null-aware check as the other nullable values; only a change from null to a
                // number, from a number to null or between numbers notifies.
                if (Nullable.Equals(this.storageLossVisualValue, value))
                {
                    return;
                }

                this.storageLossVisualValue = value;
                this.NotifyOfPropertyChange("StorageLossVisualValue");
            }
        }

        ///<inheritdoc />
        public string OptimizationStatusName
        {
            get => this.optimizationStatusName;

            set
            {
                // The status is kept as a raw string here and is not resolved to any enumeration
                // in this class.
                if (string.Equals(this.optimizationStatusName, value))
                {
                    return;
                }

                this.optimizationStatusName = value;
                this.NotifyOfPropertyChange("OptimizationStatusName");
            }
        }

        ///<inheritdoc />
        public double? VisualPriceAdvantage
        {
            get => this.visualPriceAdvantage;

            set
            {
                if (Nullable.Equals(this.visualPriceAdvantage, value))
                {
                    return;
                }

                this.visualPriceAdvantage = value;
                this.NotifyOfPropertyChange("VisualPriceAdvantage");
            }
        }

        ///<inheritdoc />
        public double? VisualIngredientWeight
        {
            get => this.visualIngredientWeight;

            set
            {
                if (Nullable.Equals(this.visualIngredientWeight, value))
                {
                    return;
                }

                this.visualIngredientWeight = value;
                this.NotifyOfPropertyChange("VisualIngredientWeight");
            }
        }

        /// <summary>
        /// Gets or sets the percentage of dry matter of the material in result formula.
        /// </summary>
        public double? VisualPercentageDM
        {
            get => this.visualPercentageDM;

            set
            {
                if (Nullable.Equals(this.visualPercentageDM, value))
                {
                    return;
                }

                this.visualPercentageDM = value;
                this.NotifyOfPropertyChange("VisualPercentageDM");
            }
        }

        /// <summary>
        /// Gets or sets the relative price of the material in the result formula.
        /// </summary>
        public double? VisualRelativePrice
        {
            get => this.visualRelativePrice;

            set
            {
                if (Nullable.Equals(this.visualRelativePrice, value))
                {
                    return;
                }

                this.visualRelativePrice = value;
                this.NotifyOfPropertyChange("VisualRelativePrice");
            }
        }

        /// <summary>
        /// Gets or sets the price of dry matter of the ingredient in the result formula.
        /// </summary>
        public double? VisualPriceOnDM
        {
            get => this.visualPriceOnDM;

            set
            {
                if (Nullable.Equals(this.visualPriceOnDM, value))
                {
                    return;
                }

                this.visualPriceOnDM = value;
                this.NotifyOfPropertyChange("VisualPriceOnDM");
            }
        }
        
        /// <summary>
        /// Gets or sets the price on a percentage of dry matter of the ingredient in the result formula before storage loss correction.
        /// </summary>
        public double? VisualPriceOnPercentDMBeforeStorageLossCorrection
        {
            get => this.visualPriceOnPercentDMBeforeStorageLossCorrection;

            set
            {
                if (Nullable.Equals(this.visualPriceOnPercentDMBeforeStorageLossCorrection, value))
                {
                    return;
                }

                this.visualPriceOnPercentDMBeforeStorageLossCorrection = value;
                // IsVisualPriceOnPercentDMReadonly depends only on whether this value is set, so
                // it is notified first; for example going from null to 12.5 turns the read-only
                // flag from true to false.
                this.NotifyOfPropertyChange("IsVisualPriceOnPercentDMReadonly");
                this.NotifyOfPropertyChange("VisualPriceOnPercentDMBeforeStorageLossCorrection");
            }
        }

        ///<inheritdoc />
        public double? VisualPriceOnPercentDMAfterStorageLossCorrection
        {
            get => this.visualPriceOnPercentDMAfterStorageLossCorrection;

            set
            {
                if (Nullable.Equals(this.visualPriceOnPercentDMAfterStorageLossCorrection, value))
                {
                    return;
                }

                // Unlike the value before the correction, this one has no dependent property, so
                // only its own name is notified.
                this.visualPriceOnPercentDMAfterStorageLossCorrection = value;
                this.NotifyOfPropertyChange("VisualPriceOnPercentDMAfterStorageLossCorrection");
            }
        }
        
        ///<inheritdoc />
        [JsonIgnore]
        public bool IsVisualPriceOnPercentDMReadonly => !this.VisualPriceOnPercentDMBeforeStorageLossCorrection.HasValue;
        
        /// <inheritdoc />
        [JsonIgnore]
        public int StorageLossNumberOfDecimalsOnGrid
        {
            // Kept with the other values but marked as excluded from JSON, unlike most of the
            // visual values above.
            get => this.storageLossNumberOfDecimalsOnGrid;
            set
            {
                // Plain integer comparison, so assigning the same decimal count does not notify.
                if (this.storageLossNumberOfDecimalsOnGrid == value)
                {
                    return;
                }

                this.storageLossNumberOfDecimalsOnGrid = value;
                this.NotifyOfPropertyChange("StorageLossNumberOfDecimalsOnGrid");
            }
        }
        #endregion

        #region Implementation of ICanBeBlockedBySecurity

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            // The flag is not stored on this value; it is read from the Ingredient list object for
            // the current MaterialId on every access.
            get => this.Ingredient.BlockedBySecurity;

            // Assigning the value already reported by the ingredient is accepted silently so that
            // generic code writing back the current state keeps working.
            set
            {
                // can be ignored
                if (this.BlockedBySecurity == value)
                {
                    return;
                }

                // Any different value is rejected because the flag belongs to the list object, not
                // to this blob.
                throw new System.NotSupportedException();
            }
        }

        #endregion

        #region Implementation of ISecurityItem

        ///<inheritdoc />
        [JsonIgnore]
        public EntityPermission Permission
        {
            // Permission is likewise taken from the Ingredient list object, so it follows the
            // current MaterialId.
            get => this.Ingredient.Permission;

            // As with BlockedBySecurity, writing the current permission is a no-op and any other
            // value is rejected below.
            set
            {
                // can be ignored
                if (this.Permission == value)
                {
                    return;
                }

                // Thrown for every permission that differs from the one held by the ingredient,
                // since this value keeps no permission of its own.
                throw new System.NotSupportedException();
            }
        }

        ///<inheritdoc />
        [JsonIgnore]
        public bool HasReadPermission => this.Ingredient.HasReadPermission;

        ///<inheritdoc />
        [JsonIgnore]
        public bool HasUpdatePermission => this.Ingredient.HasUpdatePermission;

        ///<inheritdoc />
        [JsonIgnore]
        public bool HasDeletePermission => this.Ingredient.HasDeletePermission;

        #endregion
    }
}
