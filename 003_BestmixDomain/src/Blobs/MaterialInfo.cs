/*
 * Holds the settings for one material: its identity (Id, MaterialTypeName, IsConcentrate), plus
 * optional loading-sheet, constraint, production, price and availability values, serialized to
 * JSON under short property names. Every setter returns early when the value is unchanged.
 * Otherwise it raises change notifications for itself and for each computed property that reads
 * the stored value. The identity fields make up DomainKey, which MaterialInfoCollection uses to
 * find entries. IsNotEmpty reports whether any of a chosen subset of the optional values has been
 * set.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

using DomainKeyHelper = Norrorel.Framework.Core.OverwritableObject;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Id and MaterialTypeName are stored directly; DomainType, MaterialType, MaterialTypedId,
    /// Material and the Is* flags are recomputed from them on every read, so nothing cached can go
    /// stale.
    /// </summary>
    public class MaterialInfo : BlobValue, IHasIsRecipeBase, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasCloneFromId
    {
        /// <summary>
        /// Combines the three DomainKeyField properties in their declared order (Id,
        /// MaterialTypeName, IsConcentrate). Two instances with equal values for all three give the
        /// same key, which MaterialInfoCollection.Find relies on.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => DomainKeyHelper.CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

        /// <summary>
        /// Leaves Id at 0, MaterialTypeName and ConstraintTypeName null, the bools false and every
        /// nullable value null, so IsNotEmpty starts false.
        /// </summary>
        public MaterialInfo() { }

        public MaterialInfo(Int32 id, string materialTypeName, bool isConcentrate = false)
        {
            // Goes through SetMaterial so both identity setters raise their notifications;
            // IsConcentrate is assigned afterwards and raises its own.
            this.SetMaterial(id: id, materialTypeName: materialTypeName);
            this.IsConcentrate = isConcentrate;
        }

        /// <summary>
        /// Unpacks the typed id into its Id and DomainTypeName and delegates to the constructor
        /// above.
        /// </summary>
        public MaterialInfo(NorrorelTypedId materialTypedId, bool isConcentrate = false): this(id: materialTypedId.Id, materialTypeName: materialTypedId.DomainTypeName, isConcentrate: isConcentrate) { }

        #region implemented Interfaces

        /// <summary>
        /// Id is assigned before MaterialTypeName, and each setter notifies at once. Listeners
        /// reacting to the Id change therefore see a DomainKey with the new Id and the old type
        /// name.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        /// <summary>
        /// Same value as MaterialType, resolved by name on each read; the MaterialTypeName setter
        /// notifies both.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        #endregion

        /// <summary>
        /// First part of the domain key. The setter notifies DomainKey, MaterialTypedId and
        /// Material, which all read Id, before notifying Id itself.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public Int32 Id
        {
            get => _Id;
            set
            {
                // An equal value raises no notifications, so reassigning the current Id is a
                // no-op.
                if (_Id == value)
                    return;

                _Id = value;
                this.NotifyOfPropertyChange(propertyName: nameof(DomainKey));
                this.NotifyOfPropertyChange(propertyName: nameof(MaterialTypedId));
                this.NotifyOfPropertyChange(propertyName: nameof(Material));
                this.NotifyOfPropertyChange(propertyName: nameof(Id));
            }
        }
        int _Id;

        /// <summary>
        /// Second part of the domain key and the name from which MaterialType, DomainType and the
        /// classification flags are resolved.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get => _MaterialTypeName;
            set
            {
                // Ordinal comparison: names that differ only in letter case count as a change and
                // raise every notification below.
                if (string.Equals(_MaterialTypeName, value, StringComparison.Ordinal))
                    return;

                // The list covers each property computed from the name: the key, both type
                // lookups, the typed id, the material object and the four classification flags.
                _MaterialTypeName = value;
                this.NotifyOfPropertyChange(propertyName: nameof(DomainKey));
                this.NotifyOfPropertyChange(propertyName: nameof(MaterialType));
                this.NotifyOfPropertyChange(propertyName: nameof(DomainType));
                this.NotifyOfPropertyChange(propertyName: nameof(Material));
                this.NotifyOfPropertyChange(propertyName: nameof(MaterialTypedId));
                this.NotifyOfPropertyChange(propertyName: nameof(IsIngredient));
                this.NotifyOfPropertyChange(propertyName: nameof(IsRecipe));
                this.NotifyOfPropertyChange(propertyName: nameof(IsRecipeBase));
                this.NotifyOfPropertyChange(propertyName: nameof(IsProduct));
                this.NotifyOfPropertyChange(propertyName: nameof(MaterialTypeName));
            }
        }

        string _MaterialTypeName;

        #region helper properties

        /// <summary>
        /// Looked up by name on every access, so it follows MaterialTypeName immediately.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Rebuilt from the current name and Id on each read; both setters notify it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// These four flags delegate to extension methods on the name string and are re-evaluated
        /// on every read.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => MaterialTypeName.IsIngredient();

        [JsonIgnore]
        public bool IsRecipe => MaterialTypeName.IsRecipe();

        [JsonIgnore]
        public bool IsRecipeBase => MaterialTypeName.IsRecipeBase();

        [JsonIgnore]
        public bool IsProduct => MaterialTypeName.IsProduct();

        #endregion
       
        /// <summary>
        /// Third part of the domain key. The same material as concentrate and as non-concentrate
        /// gives two different keys, so one collection can hold both.
        /// </summary>
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_Concentrate")]
        [JsonProperty("IC")]
        public bool IsConcentrate
        {
            get => _IsConcentrate;
            set
            {
                if (_IsConcentrate == value)
                    return;

                _IsConcentrate = value;
                this.NotifyOfPropertyChange(propertyName: nameof(DomainKey));
                this.NotifyOfPropertyChange(propertyName: nameof(IsConcentrate));
            }
        }
        bool _IsConcentrate;

        /// <summary>
        /// Fetches the material by resolved type and Id through GetListObject. The as-cast yields
        /// null when the returned object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        #region LoadingSheet

        /// <summary>
        /// Each loading-sheet setter also notifies IsNotEmpty, because each of these values counts
        /// toward it.
        /// </summary>
        [JsonProperty("LSRF")]
        [DatabaseField]
        public string LoadingSheetRoundingFactor
        {
            get => _LoadingSheetRoundingFactor;
            set
            {
                if (string.Equals(_LoadingSheetRoundingFactor, value, StringComparison.Ordinal))
                    return;

                _LoadingSheetRoundingFactor = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(LoadingSheetRoundingFactor));
            }
        }
        string _LoadingSheetRoundingFactor;

        [JsonProperty("LSDMR")]
        [DatabaseField]
        public double? LoadingSheetDryMatterRange
        {
            get => _LoadingSheetDryMatterRange;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a number as
                // different, so clearing a value that is already null raises nothing.
                if (Nullable.Equals(_LoadingSheetDryMatterRange, value))
                    return;

                _LoadingSheetDryMatterRange = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(LoadingSheetDryMatterRange));
            }
        }
        double? _LoadingSheetDryMatterRange;

        [JsonProperty("LSDMS")]
        [DatabaseField]
        public double? LoadingSheetDryMatterStep
        {
            get => _LoadingSheetDryMatterStep;
            set
            {
                if (Nullable.Equals(_LoadingSheetDryMatterStep, value))
                    return;

                _LoadingSheetDryMatterStep = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(LoadingSheetDryMatterStep));
            }
        }
        double? _LoadingSheetDryMatterStep;

        [JsonProperty("LSP")]
        [DatabaseField]
        public bool? LoadingSheetPrint
        {
            get => _LoadingSheetPrint;
            set
            {
                if (Nullable.Equals(_LoadingSheetPrint, value))
                    return;

                _LoadingSheetPrint = value;
                // LoadingSheetUseInReport reads this value, so it is notified as well.
                this.NotifyOfPropertyChange(propertyName: nameof(LoadingSheetUseInReport));
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(LoadingSheetPrint));
            }
        }
        bool? _LoadingSheetPrint;

        /// <summary>
        /// An unset value defaults to true: null gives true, false gives false, true gives true.
        /// </summary>
        [JsonIgnore]
        public bool LoadingSheetUseInReport => LoadingSheetPrint ?? true;

        #endregion

        /// <summary>
        /// Being non-nullable, Balance counts toward IsNotEmpty only when true; false looks the
        /// same as never set.
        /// </summary>
        [JsonProperty("B")]
        [DatabaseField]
        [FieldToken("Field_Balance")]
        public bool Balance
        {
            get => _Balance;
            set
            {
                if (_Balance == value)
                    return;

                _Balance = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(Balance));
            }
        }
        bool _Balance;

        [JsonProperty("Min")]
        [DatabaseField]
        public double? Minimum
        {
            get => _Minimum;
            set
            {
                if (Nullable.Equals(_Minimum, value))
                    return;

                _Minimum = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(Minimum));
            }
        }
        double? _Minimum;

        [JsonProperty("Max")]
        [DatabaseField]
        public double? Maximum
        {
            get => _Maximum;
            set
            {
                if (Nullable.Equals(_Maximum, value))
                    return;

                _Maximum = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(Maximum));
            }
        }
        double? _Maximum;

        [JsonProperty("Type")]
        [DatabaseField]
        public string ConstraintTypeName
        {
            get => _ConstraintTypeName;
            set
            {
                if (string.Equals(_ConstraintTypeName, value, StringComparison.Ordinal))
                    return;

                _ConstraintTypeName = value;
                this.NotifyOfPropertyChange(propertyName: nameof(ConstraintType));
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(ConstraintTypeName));
            }
        }
        string _ConstraintTypeName;

        /// <summary>
        /// RobotFeeding notifies only itself and is not one of the values IsNotEmpty checks.
        /// Setting it alone leaves the info counted as empty, and WithoutEmpty drops such an entry.
        /// </summary>
        [JsonProperty("RF")]
        [DatabaseField]
        public bool RobotFeeding
        {
            get => _RobotFeeding;
            set
            {
                if (_RobotFeeding == value)
                    return;

                _RobotFeeding = value;
                this.NotifyOfPropertyChange(propertyName: nameof(RobotFeeding));
            }
        }
        bool _RobotFeeding;

        /// <summary>
        /// Only the name is stored; ConstraintTypeName carries the value for serialization and
        /// storage.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // A null name reads as AmountRecipe, so an unset constraint behaves as AmountRecipe
            // without affecting IsNotEmpty.
            get => ConstraintTypeName == null
                ? BestmixFormulaMaterialConstraintType.AmountRecipe
                : BestmixFormulaMaterialConstraintType.GetByName(name: ConstraintTypeName);
            set
            {
                // Compares resolved values. Assigning AmountRecipe while the name is null finds
                // them equal and returns, so the name stays null and IsNotEmpty stays unchanged.
                if (Equals(objA: ConstraintType, objB: value))
                    return;

                // Assigning null stores a null name, which reads back as AmountRecipe. The
                // ConstraintTypeName setter already notifies ConstraintType, so listeners receive
                // that notification twice.
                ConstraintTypeName = value?.Name;
                this.NotifyOfPropertyChange(propertyName: nameof(ConstraintType));
            }
        }

        /// <summary>
        /// ProductionMinimum, Capacity and StepValue each count toward IsNotEmpty.
        /// </summary>
        [JsonProperty("PM")]
        [DatabaseField]
        [FieldToken("Field_Threshold")]
        public double? ProductionMinimum
        {
            get => _ProductionMinimum;
            set
            {
                if (Nullable.Equals(_ProductionMinimum, value))
                    return;

                _ProductionMinimum = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(ProductionMinimum));
            }
        }
        double? _ProductionMinimum;

        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken("Field_Capacity")]
        public double? Capacity
        {
            get => _Capacity;
            set
            {
                if (Nullable.Equals(_Capacity, value))
                    return;

                _Capacity = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(Capacity));
            }
        }
        double? _Capacity;

        [JsonProperty("SV")]
        [DatabaseField]
        [FieldToken("Field_RoundingFactor")]
        public double? StepValue
        {
            get => _StepValue;
            set
            {
                if (Nullable.Equals(_StepValue, value))
                    return;

                _StepValue = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(StepValue));
            }
        }
        double? _StepValue;

        /// <summary>
        /// This and the two flags below notify only themselves and are not part of IsNotEmpty.
        /// </summary>
        [JsonProperty("PMFPP")]
        [DatabaseField]
        public bool? ProductionMinimumFromProductionParameters
        {
            get => _ProductionMinimumFromProductionParameters;
            set
            {
                if (Nullable.Equals(_ProductionMinimumFromProductionParameters, value))
                    return;

                _ProductionMinimumFromProductionParameters = value;
                this.NotifyOfPropertyChange(propertyName: nameof(ProductionMinimumFromProductionParameters));
            }
        }
        bool? _ProductionMinimumFromProductionParameters;

        [JsonProperty("CFPP")]
        [DatabaseField]
        public bool? CapacityFromProductionParameters
        {
            get => _CapacityFromProductionParameters;
            set
            {
                if (Nullable.Equals(_CapacityFromProductionParameters, value))
                    return;

                _CapacityFromProductionParameters = value;
                this.NotifyOfPropertyChange(propertyName: nameof(CapacityFromProductionParameters));
            }
        }
        bool? _CapacityFromProductionParameters;

        [JsonProperty("SVFPP")]
        [DatabaseField]
        public bool? StepValueFromProductionParameters
        {
            get => _StepValueFromProductionParameters;
            set
            {
                if (Nullable.Equals(_StepValueFromProductionParameters, value))
                    return;

                _StepValueFromProductionParameters = value;
                this.NotifyOfPropertyChange(propertyName: nameof(StepValueFromProductionParameters));
            }
        }
        bool? _StepValueFromProductionParameters;

        /// <summary>
        /// Price counts toward IsNotEmpty; IsPriceOverlay, IsPriceDefault and the two price ids
        /// below notify only themselves and do not.
        /// </summary>
        [JsonProperty("P")]
        [DatabaseField]
        [FieldToken("Field_Price")]
        public double? Price
        {
            get => _Price;
            set
            {
                if (Nullable.Equals(_Price, value))
                    return;

                _Price = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(Price));
            }
        }
        double? _Price;

        [JsonProperty("IPO")]
        [DatabaseField]
        public bool? IsPriceOverlay
        {
            get => _IsPriceOverlay;
            set
            {
                if (Nullable.Equals(_IsPriceOverlay, value))
                    return;

                _IsPriceOverlay = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsPriceOverlay));
            }
        }
        bool? _IsPriceOverlay;

        [JsonProperty("IPD")]
        [DatabaseField]
        public bool? IsPriceDefault
        {
            get => _IsPriceDefault;
            set
            {
                if (Nullable.Equals(_IsPriceDefault, value))
                    return;

                _IsPriceDefault = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsPriceDefault));
            }
        }
        bool? _IsPriceDefault;

        [JsonProperty("IPS")]
        [DatabaseField]
        public int? IngredientPriceSiteId
        {
            get => _IngredientPriceSiteId;
            set
            {
                if (Nullable.Equals(_IngredientPriceSiteId, value))
                    return;

                _IngredientPriceSiteId = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IngredientPriceSiteId));
            }
        }
        int? _IngredientPriceSiteId;

        [JsonProperty("IPC")]
        [DatabaseField]
        public int? IngredientPriceCustomerId
        {
            get => _IngredientPriceCustomerId;
            set
            {
                if (Nullable.Equals(_IngredientPriceCustomerId, value))
                    return;

                _IngredientPriceCustomerId = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IngredientPriceCustomerId));
            }
        }
        int? _IngredientPriceCustomerId;

        /// <summary>
        /// Null means unset. Because the check is for null, an explicit false still makes
        /// IsNotEmpty true.
        /// </summary>
        [JsonProperty("A")]
        [DatabaseField]
        [FieldToken("Field_Available")]
        public bool? IsAvailable
        {
            get => _IsAvailable;
            set
            {
                if (Nullable.Equals(_IsAvailable, value))
                    return;

                _IsAvailable = value;
                this.NotifyOfPropertyChange(propertyName: nameof(IsNotEmpty));
                this.NotifyOfPropertyChange(propertyName: nameof(IsAvailable));
            }
        }
        bool? _IsAvailable;

        /// <summary>
        /// True as soon as any listed value is set. For example, with everything unset except
        /// IsAvailable = false, the result is true because IsAvailable is not null. An empty
        /// LoadingSheetRoundingFactor counts as unset. Identity fields, RobotFeeding, the
        /// FromProductionParameters flags, the price overlay and default flags, the price ids and
        /// CloneFromId are not checked.
        /// </summary>
        [JsonIgnore]
        public bool IsNotEmpty =>
            !string.IsNullOrEmpty(LoadingSheetRoundingFactor) ||
            LoadingSheetDryMatterRange != null ||
            LoadingSheetDryMatterStep != null ||
            LoadingSheetPrint != null ||
            Balance ||
            Minimum != null ||
            Maximum != null ||
            ConstraintTypeName != null ||
            ProductionMinimum != null ||
            Capacity != null ||
            StepValue != null ||
            Price != null ||
            IsAvailable != null;

        /// <summary>
        /// Unlike the other settings it carries no DatabaseField attribute, and it is not counted
        /// by IsNotEmpty.
        /// </summary>
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get => _CloneFromId;
            set
            {
                if (Nullable.Equals(_CloneFromId, value))
                    return;

                _CloneFromId = value;
                this.NotifyOfPropertyChange(propertyName: nameof(CloneFromId));
            }
        }
        int? _CloneFromId;
    }
}
