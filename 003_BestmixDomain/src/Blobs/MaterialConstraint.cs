/*
 * Holds one material's constraint settings as a blob value that raises change notifications. These
 * cover identity, min/max and limit bounds, production and cost sensitivity values, availability
 * flags and enzyme data. Every setter compares the new value with its backing field and returns
 * early when they are equal. Otherwise it stores the value and notifies both the property and each
 * computed property that reads it, so bound views refresh derived values such as DomainKey,
 * Material, MaterialDescription or the availability image and token. Identity is the triple Id,
 * MaterialTypeName and IsConcentrate, and the referenced material is resolved on every read from
 * list objects, the attached Formula or the clone source. Availability is derived from the site,
 * price, sub-recipe and user flags through a chain of computed properties, and
 * GetConstraintDetailInfo builds a display text from Code and the material's description unless an
 * overrule text is set.
 */
#region Using

using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
#endregion

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A constraint of a material in a recipe, product or productionorder.
    /// </summary>
    public sealed class MaterialConstraint : 
        BlobValue,
        IHasMaterialConstraint,
        IHasUseMinMaxLowerUpperLimit,
        IHasMinMaxLowerUpperLimit,
        IHasMinMax,
        IHasMaterialConstraintsDecoration,
        IHasRestrictionSensitivity,
        IHasCostSensitivity,
        IHasDomainKey,
        IHasIngredientOverlayDescription,
        IHasIsRecipeBase,
        IHasIsActiveProduct,
        IHasSetMaterial,
        IHasMaterialTypedId,
        IHasMaterialTypeName,
        IHasId,
        IHasCloneFromId,
        IHasPushPullFrameworkMaterialConstraintValue,
        IHasPushPullFrameworkValue,
        IHasPushPullFrameworkConstraint,
        IHasPushPullFrameworkVisualMinMaxLowerUpperLimit,
        IHasGetConstraintDetailInfo,
        IHasProductIdAtSave
    {
        #region Fields

        /// <summary>
        /// Backing fields for the notifying properties below. Each visual field is stored
        /// separately from its non-visual counterpart, and nothing in this class copies one into
        /// the other.
        /// </summary>
        private int id;
        private string materialTypeName;
        private bool use;
        private bool isConcentrate;
        private double? minimum;
        private double? visualMinimum;
        private double? maximum;
        private double? visualMaximum;
        private double? rootMinimum;
        private double? visualRootMinimum;
        private double? rootMaximum;
        private double? visualRootMaximum;
        private double? lowerLimit;
        private double? visualLowerLimit;
        private double? upperLimit;
        private double? visualUpperLimit;
        /// <summary>
        /// Backs ConstraintTypeName, not LimitTypeId. While it is null, ConstraintType reads as
        /// AmountRecipe.
        /// </summary>
        private string limitTypeName;
        private int? limitTypeId;
        private int? minMaxCommandId;
        private int? limitsCommandId;
        private bool isMinMaxFrameworkValueOverwritten;
        private bool isLimitsFrameworkValueOverwritten;
        private bool isFloater;
        private bool isActiveProduct;
        private double? productionMinimum;
        private double? capacity;
        private double? stepValue;
        private double? visualProductionMinimum;
        private double? visualCapacity;
        private double? visualStepValue;
        private bool productionMinimumFromMaterialInfo;
        private bool capacityFromMaterialInfo;
        private bool productionMinimumFromProductionParameters;
        private bool capacityFromProductionParameters;
        private bool stepValueFromMaterialInfo;
        private bool stepValueFromProductionParameters;
        private bool stepValueFromLoadingSheet;
        private bool shouldSkipLoadOfDefaultDosingPlace;
        private int sequence;
        private double? costUnit;
        private double? costFrom;
        private double? costTill;
        private double? fromValue;
        private double? lowerPrice;
        private double? upperPrice;
        private double? visualCostUnit;
        private double? visualCostFrom;
        private double? visualCostTill;
        private double? visualFromValue;
        private double? visualLowerPrice;
        private double? visualUpperPrice;
        private double? visualStdCostPerUnit;
        private bool availableForSite;
        /// <summary>
        /// Null means no user decision. In that case AvailableForOptimizer and ActualAvailable fall
        /// back to the site, price and sub-recipe flags instead of using this value.
        /// </summary>
        private bool? userAvailable;
        private bool unavailableByPrice;
        private bool availabilityEnabled;
        private bool unavailableBecauseGeneralSubRecipeInCustomerRecipe;
        private bool isProductOnlyMaterial;
        /// <summary>
        /// Null is reported as "Unknown" by the EnzymeTypeName getter, and all enzyme type tests
        /// derive from that reported name.
        /// </summary>
        private string enzymeTypeName;
        private EnzymeModel enzymeModel;
        /// <summary>
        /// Not serialized. GetFromCacheOrTemp consults it only when Id is zero or negative and the
        /// formula's Id equals Id.
        /// </summary>
        private Formula formula;
        private string ingredientOverlayDescription;
        private int? cloneFromId;
        private int? productIdAtSave;
        /// <summary>
        /// When non-null, GetConstraintDetailInfo returns this text unchanged instead of building
        /// one from Code and the material description.
        /// </summary>
        private string constraintDetailInfoOverrule;

        #endregion

        /// <summary>
        /// Domainkey based on: Id, MaterialTypeName and IsConcentrate.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Id,MaterialTypeName, IsConcentrate);

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public MaterialConstraint()
        {
        }

        /// <summary>
        /// Constructor that initializes to a state that should be allowed for save.
        /// </summary>
        /// <param name="materialTypeName"></param>
        /// <param name="id"></param>
        /// <param name="isConcentrate"></param>
        public MaterialConstraint(
            string materialTypeName,
            int id,
            bool isConcentrate = false)
        {
            // Goes through the property setters, so the Id setter and then the MaterialTypeName
            // setter each raise their dependent notifications, DomainKey included, while the
            // object is still being constructed.
            SetMaterial(id, materialTypeName);
            // Set last to complete the three-part domain key. With the default false the setter
            // returns early and raises nothing, because the backing field already holds false.
            IsConcentrate = isConcentrate;
        }

        /// <summary>
        /// Alternative constructor that initializes to a state that should be allowed for save.
        /// </summary>
        /// <param name="materialTypedId"></param>
        /// <param name="isConcentrate"></param>
        public MaterialConstraint(
            NorrorelTypedId materialTypedId,
            bool isConcentrate = false)
            : this(materialTypedId.DomainTypeName, materialTypedId.Id, isConcentrate)
        {
        }

        /// <inheritdoc cref="IHasSetMaterial" />
        public void SetMaterial(int id, string materialTypeName)
        {
            // Id is assigned before the type name. Between the two steps, anything reacting to the
            // Id notifications sees the new Id combined with the old MaterialTypeName, for example
            // in Material or MaterialTypedId, until the next line runs.
            Id = id;
            MaterialTypeName = materialTypeName;
        }
        
        /// <summary>
        /// Type of domain
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        /// <summary>
        /// The material's id.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            // Plain read of the backing field. DomainKey, MaterialTypedId and the material lookup
            // all read Id through this getter.
            get => id;
            set
            {
                // Assigning the current id returns here, so no dependent property is announced.
                if (id == value)
                {
                    return;
                }
                id = value;
                // Id is the first domain key field, and Material, Code, MaterialDescription,
                // MaterialTypedId and IngredientId all read it. Each of them is therefore
                // announced before Id itself. IngredientId yields this Id only when
                // MaterialTypeName equals the Ingredient name exactly, and int.MinValue otherwise.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => IngredientId);
                NotifyOfPropertyChange(() => Id);
            }
        }

        /// <summary>
        /// The material's type name. Only values from the MaterialType enum are allowed.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_MaterialType))]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            // Stored as a plain string. MaterialType, DomainType and every Is* type test resolve
            // from it on each read, so nothing derived from it is cached.
            get => materialTypeName;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so a
                // name differing only in case counts as a change.
                if (string.Equals(materialTypeName, value))
                {
                    return;
                }
                materialTypeName = value;
                // The type name feeds the domain key, MaterialType and DomainType, the material
                // lookup with its Code and description, MaterialTypedId, IngredientId and every
                // Is* test, so all of them are announced. IsHistoricalProduct is included because
                // it reads IsProduct.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => DomainType);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => IsLot);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => IsInclude);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => IsHistoricalProduct);
                NotifyOfPropertyChange(() => IsProductMaster);
                NotifyOfPropertyChange(() => IsProductionOrder);
                NotifyOfPropertyChange(() => IngredientId);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        /// <summary>
        /// The MaterialType.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The typed id used to identify the material.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Whether the material represents an Ingredient.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        /// <summary>
        /// Whether the material represents a Lot.
        /// </summary>
        [JsonIgnore]
        public bool IsLot => MaterialTypeName == BestmixDomainType.Lot.Name;

        /// <summary>
        /// Whether the material represents a RecipeBase.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);
        
        /// <summary>
        /// Whether the material represents an Include.
        /// </summary>
        [JsonIgnore]
        public bool IsInclude => DomainTypeHelper.IsInclude(MaterialTypeName);

        /// <summary>
        /// Whether the material represents a Recipe.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        /// <summary>
        /// Whether the material represents a Product.
        /// </summary>
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        /// <summary>
        /// Whether the material represents a ProductMaster.
        /// </summary>
        [JsonIgnore]
        public bool IsProductMaster => DomainTypeHelper.IsProductMaster(MaterialTypeName);

        /// <summary>
        /// Whether the material represents a ProductionOrder.
        /// </summary>
        [JsonIgnore]
        public bool IsProductionOrder => DomainTypeHelper.IsProductionOrder(MaterialTypeName);
        
        /// <summary>
        /// The material that is identified with MaterialTypeName and Id.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetFromCacheOrTemp(MaterialType, Id);
        
        /// <summary>
        /// The code of the constraint.
        /// </summary>
        [JsonIgnore]
        public string Code => Material?.Code;

        /// <summary>
        /// Whether this constraint is used for optimization.
        /// </summary>
        [JsonProperty("Use")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Use))]
        public bool Use
        {
            // Stored and announced only. No other property or method in this class reads Use.
            get => use;
            set
            {
                if (use == value)
                {
                    return;
                }
                use = value;
                NotifyOfPropertyChange(() => Use);
            }
        }

        /// <summary>
        /// Whether the material should be handled concentrated or not.
        /// </summary>
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Concentrate))]
        public bool IsConcentrate
        {
            // Third part of the domain key, after Id and MaterialTypeName.
            get => isConcentrate;
            set
            {
                if (isConcentrate == value)
                {
                    return;
                }
                isConcentrate = value;
                // Because IsConcentrate is part of DomainKey, two constraints on the same material
                // that differ only in this flag produce different keys, so DomainKey is announced
                // as well.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Min))]
        public double? Minimum
        {
            // Plain stored bound with no clamping or ordering check against Maximum, LowerLimit or
            // UpperLimit in this class.
            get => minimum;
            set
            {
                // The static Equals on nullable doubles treats null and null as equal and null
                // versus any number as different. Clearing an already empty minimum therefore
                // raises nothing, while setting 0 over null is a change.
                if (Equals(minimum, value))
                {
                    return;
                }
                minimum = value;
                NotifyOfPropertyChange(() => Minimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualMinimum
        {
            // Independent of Minimum. Setting one never updates or announces the other.
            get => visualMinimum;
            set
            {
                if (Equals(visualMinimum, value))
                {
                    return;
                }
                visualMinimum = value;
                NotifyOfPropertyChange(() => VisualMinimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Max))]
        public double? Maximum
        {
            // Stored as given. A Maximum below Minimum is neither rejected nor swapped here.
            get => maximum;
            set
            {
                if (Equals(maximum, value))
                {
                    return;
                }
                maximum = value;
                NotifyOfPropertyChange(() => Maximum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualMaximum
        {
            get => visualMaximum;
            set
            {
                if (Equals(visualMaximum, value))
                {
                    return;
                }
                visualMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("RMin")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_RootMin))]
        public double? RootMinimum
        {
            // RootMinimum and RootMaximum have their own JSON names, RMin and RMax, and are stored
            // apart from Minimum and Maximum. No code here derives one pair from the other.
            get => rootMinimum;
            set
            {
                if (Equals(rootMinimum, value))
                {
                    return;
                }
                rootMinimum = value;
                NotifyOfPropertyChange(() => RootMinimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualRootMinimum
        {
            get => visualRootMinimum;
            set
            {
                if (Equals(visualRootMinimum, value))
                {
                    return;
                }
                visualRootMinimum = value;
                NotifyOfPropertyChange(() => VisualRootMinimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("RMax")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_RootMax))]
        public double? RootMaximum
        {
            get => rootMaximum;
            set
            {
                if (Equals(rootMaximum, value))
                {
                    return;
                }
                rootMaximum = value;
                NotifyOfPropertyChange(() => RootMaximum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualRootMaximum
        {
            get => visualRootMaximum;
            set
            {
                if (Equals(visualRootMaximum, value))
                {
                    return;
                }
                visualRootMaximum = value;
                NotifyOfPropertyChange(() => VisualRootMaximum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("LL")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_LowerLimit))]
        public double? LowerLimit
        {
            // LowerLimit and UpperLimit are serialized as LL and UL and follow the same
            // equal-value early return as the other bounds.
            get => lowerLimit;
            set
            {
                if (Equals(lowerLimit, value))
                {
                    return;
                }
                lowerLimit = value;
                NotifyOfPropertyChange(() => LowerLimit);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualLowerLimit
        {
            get => visualLowerLimit;
            set
            {
                if (Equals(visualLowerLimit, value))
                {
                    return;
                }
                visualLowerLimit = value;
                NotifyOfPropertyChange(() => VisualLowerLimit);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("UL")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_UpperLimit))]
        public double? UpperLimit
        {
            get => upperLimit;
            set
            {
                if (Equals(upperLimit, value))
                {
                    return;
                }
                upperLimit = value;
                NotifyOfPropertyChange(() => UpperLimit);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualUpperLimit
        {
            // The visual limits are not marked as database fields, unlike LowerLimit and
            // UpperLimit.
            get => visualUpperLimit;
            set
            {
                if (Equals(visualUpperLimit, value))
                {
                    return;
                }
                visualUpperLimit = value;
                NotifyOfPropertyChange(() => VisualUpperLimit);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("ConstraintType")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ConstraintType))]
        public string ConstraintTypeName
        {
            // Reads the limitTypeName field, which is the backing store of the constraint type
            // name despite its field name.
            get => limitTypeName;
            set
            {
                // The static Equals on two strings compares their values, and null equals null, so
                // reassigning the same name raises nothing.
                if (Equals(limitTypeName, value))
                {
                    return;
                }
                limitTypeName = value;
                // ConstraintType is computed from this name, so it is announced before the name
                // itself.
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // A null name reads as AmountRecipe, and any other name is resolved through GetByName
            // on every read with nothing cached.
            get => ConstraintTypeName == null
                ? BestmixFormulaMaterialConstraintType.AmountRecipe
                : BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);
            set
            {
                // Compares against the computed type, not the stored name. For example, while the
                // name is null, assigning AmountRecipe matches the fallback and returns here, so
                // the name stays null.
                if (Equals(ConstraintType, value))
                {
                    return;
                }
                // Assigning null clears the name, and the getter then falls back to AmountRecipe.
                // The ConstraintTypeName setter has already announced ConstraintType, so it is
                // raised a second time by the next line.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(() => ConstraintType);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("LTId")]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_LimitType))]
        public int? LimitTypeId
        {
            // Only the id is stored and serialized (as LTId). The LimitType object is looked up
            // from it on demand.
            get => limitTypeId;
            set
            {
                if (Equals(limitTypeId, value))
                {
                    return;
                }
                limitTypeId = value;
                // LimitType calls GetListObject with this id on every read, so it is announced
                // before the id itself.
                NotifyOfPropertyChange(() => LimitType);
                NotifyOfPropertyChange(() => LimitTypeId);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonIgnore]
        public ListLimitType LimitType => GetListObject<ListLimitType>(LimitTypeId, true);
        
        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("MMCId")]
        [DatabaseField]
        public int? MinMaxCommandId
        {
            // The two command ids and the two overwritten flags below are only stored, serialized
            // and announced. No logic in this class reads them.
            get => minMaxCommandId;
            set
            {
                if (Equals(minMaxCommandId, value))
                {
                    return;
                }
                minMaxCommandId = value;
                NotifyOfPropertyChange(() => MinMaxCommandId);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("LLULCId")]
        [DatabaseField]
        public int? LimitsCommandId
        {
            get => limitsCommandId;
            set
            {
                if (Equals(limitsCommandId, value))
                {
                    return;
                }
                limitsCommandId = value;
                NotifyOfPropertyChange(() => LimitsCommandId);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("MMFVO")]
        [DatabaseField]
        public bool IsMinMaxFrameworkValueOverwritten
        {
            // Marks the min/max pair as overwritten. Nothing here resets it when Minimum or
            // Maximum change.
            get => isMinMaxFrameworkValueOverwritten;
            set
            {
                if (isMinMaxFrameworkValueOverwritten == value)
                {
                    return;
                }
                isMinMaxFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(() => IsMinMaxFrameworkValueOverwritten);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [JsonProperty("LLULFVO")]
        [DatabaseField]
        public bool IsLimitsFrameworkValueOverwritten
        {
            get => isLimitsFrameworkValueOverwritten;
            set
            {
                if (isLimitsFrameworkValueOverwritten == value)
                {
                    return;
                }
                isLimitsFrameworkValueOverwritten = value;
                NotifyOfPropertyChange(() => IsLimitsFrameworkValueOverwritten);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool IsFloater
        {
            // Not serialized under a JSON name of its own and not marked as a database field; it
            // is only stored and announced.
            get => isFloater;
            set
            {
                if (isFloater == value)
                {
                    return;
                }
                isFloater = value;
                NotifyOfPropertyChange(() => IsFloater);
            }
        }

        /// <inheritdoc cref="IHasIsActiveProduct" />
        public bool IsActiveProduct
        {
            // Read by IsHistoricalProduct, which is true for a product material whose flag here is
            // false.
            get => isActiveProduct;
            set
            {
                if (isActiveProduct == value)
                {
                    return;
                }
                isActiveProduct = value;
                // IsHistoricalProduct is IsProduct and not IsActiveProduct. Flipping this flag
                // changes it for product materials, so it is announced first. For example, a
                // product with this flag false is historical, which also makes
                // IsActiveIngredientRecipeOrProduct false.
                NotifyOfPropertyChange(() => IsHistoricalProduct);
                NotifyOfPropertyChange(() => IsActiveProduct);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? ProductionMinimum
        {
            // Production minimum, capacity and step value each have a visual twin and From* source
            // flags. This class keeps them as plain stored values with no cross-updates.
            get => productionMinimum;
            set
            {
                if (Equals(productionMinimum, value))
                {
                    return;
                }
                productionMinimum = value;
                NotifyOfPropertyChange(() => ProductionMinimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? Capacity
        {
            get => capacity;
            set
            {
                if (Equals(capacity, value))
                {
                    return;
                }
                capacity = value;
                NotifyOfPropertyChange(() => Capacity);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? StepValue
        {
            get => stepValue;
            set
            {
                if (Equals(stepValue, value))
                {
                    return;
                }
                stepValue = value;
                NotifyOfPropertyChange(() => StepValue);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualProductionMinimum
        {
            get => visualProductionMinimum;
            set
            {
                if (Equals(visualProductionMinimum, value))
                {
                    return;
                }
                visualProductionMinimum = value;
                NotifyOfPropertyChange(() => VisualProductionMinimum);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualCapacity
        {
            get => visualCapacity;
            set
            {
                if (Equals(visualCapacity, value))
                {
                    return;
                }
                visualCapacity = value;
                NotifyOfPropertyChange(() => VisualCapacity);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public double? VisualStepValue
        {
            get => visualStepValue;
            set
            {
                if (Equals(visualStepValue, value))
                {
                    return;
                }
                visualStepValue = value;
                NotifyOfPropertyChange(() => VisualStepValue);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool ProductionMinimumFromMaterialInfo
        {
            // The From* source flags are independent booleans. Nothing here requires exactly one
            // source per value, so StepValue may be flagged as coming from material info,
            // production parameters and the loading sheet at the same time.
            get => productionMinimumFromMaterialInfo;
            set
            {
                if (productionMinimumFromMaterialInfo == value)
                {
                    return;
                }
                productionMinimumFromMaterialInfo = value;
                NotifyOfPropertyChange(() => ProductionMinimumFromMaterialInfo);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool CapacityFromMaterialInfo
        {
            get => capacityFromMaterialInfo;
            set
            {
                if (capacityFromMaterialInfo == value)
                {
                    return;
                }
                capacityFromMaterialInfo = value;
                NotifyOfPropertyChange(() => CapacityFromMaterialInfo);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool ProductionMinimumFromProductionParameters
        {
            get => productionMinimumFromProductionParameters;
            set
            {
                if (productionMinimumFromProductionParameters == value)
                {
                    return;
                }
                productionMinimumFromProductionParameters = value;
                NotifyOfPropertyChange(() => ProductionMinimumFromProductionParameters);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool CapacityFromProductionParameters
        {
            get => capacityFromProductionParameters;
            set
            {
                if (capacityFromProductionParameters == value)
                {
                    return;
                }
                capacityFromProductionParameters = value;
                NotifyOfPropertyChange(() => CapacityFromProductionParameters);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool StepValueFromMaterialInfo
        {
            get => stepValueFromMaterialInfo;
            set
            {
                if (stepValueFromMaterialInfo == value)
                {
                    return;
                }
                stepValueFromMaterialInfo = value;
                NotifyOfPropertyChange(() => StepValueFromMaterialInfo);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool StepValueFromProductionParameters
        {
            get => stepValueFromProductionParameters;
            set
            {
                if (stepValueFromProductionParameters == value)
                {
                    return;
                }
                stepValueFromProductionParameters = value;
                NotifyOfPropertyChange(() => StepValueFromProductionParameters);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool StepValueFromLoadingSheet
        {
            get => stepValueFromLoadingSheet;
            set
            {
                if (stepValueFromLoadingSheet == value)
                {
                    return;
                }
                stepValueFromLoadingSheet = value;
                NotifyOfPropertyChange(() => StepValueFromLoadingSheet);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        public bool ShouldSkipLoadOfDefaultDosingPlace
        {
            // Stored and announced only. Nothing in this class reads it.
            get => shouldSkipLoadOfDefaultDosingPlace;
            set
            {
                if (shouldSkipLoadOfDefaultDosingPlace == value)
                {
                    return;
                }
                shouldSkipLoadOfDefaultDosingPlace = value;
                NotifyOfPropertyChange(() => ShouldSkipLoadOfDefaultDosingPlace);
            }
        }

        /// <inheritdoc cref="IHasMinMaxLowerUpperLimit" />
        [ParticipatesInHasChanges]
        public int Sequence
        {
            // The only plain value here marked ParticipatesInHasChanges. It is not a database
            // field and has no JSON name of its own.
            get => sequence;
            set
            {
                if (sequence == value)
                {
                    return;
                }
                sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? CostUnit
        {
            // The cost sensitivity values and their visual twins are stored and announced only. No
            // price or range is derived from them in this class.
            get => costUnit;
            set
            {
                if (Equals(costUnit, value))
                {
                    return;
                }
                costUnit = value;
                NotifyOfPropertyChange(() => CostUnit);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? CostFrom
        {
            get => costFrom;
            set
            {
                if (Equals(costFrom, value))
                {
                    return;
                }
                costFrom = value;
                NotifyOfPropertyChange(() => CostFrom);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? CostTill
        {
            get => costTill;
            // Same equal-value early return as the other nullable doubles, so a null over null
            // assignment is ignored.
            set {
                if (Equals(costTill, value))
                {
                    return;
                }
                costTill = value;
                NotifyOfPropertyChange(() => CostTill);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? FromValue
        {
            get => fromValue;
            set
            {
                if (Equals(fromValue, value))
                {
                    return;
                }
                fromValue = value;
                NotifyOfPropertyChange(() => FromValue);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? LowerPrice
        {
            get => lowerPrice;
            set
            {
                if (Equals(lowerPrice, value))
                {
                    return;
                }
                lowerPrice = value;
                NotifyOfPropertyChange(() => LowerPrice);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? UpperPrice
        {
            get => upperPrice;
            set
            {
                if (Equals(upperPrice, value))
                {
                    return;
                }
                upperPrice = value;
                NotifyOfPropertyChange(() => UpperPrice);
            }
        }

        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualCostUnit
        {
            get => visualCostUnit;
            set
            {
                if (Equals(visualCostUnit, value))
                {
                    return;
                }
                visualCostUnit = value;
                NotifyOfPropertyChange(() => VisualCostUnit);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualCostFrom
        {
            get => visualCostFrom;
            set
            {
                if (Equals(visualCostFrom, value))
                {
                    return;
                }
                visualCostFrom = value;
                NotifyOfPropertyChange(() => VisualCostFrom);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualCostTill
        {
            get => visualCostTill;
            set
            {
                if (Equals(visualCostTill, value))
                {
                    return;
                }
                visualCostTill = value;
                NotifyOfPropertyChange(() => VisualCostTill);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualFromValue
        {
            get => visualFromValue;
            set
            {
                if (Equals(visualFromValue, value))
                {
                    return;
                }
                visualFromValue = value;
                NotifyOfPropertyChange(() => VisualFromValue);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualLowerPrice
        {
            get => visualLowerPrice;
            set
            {
                if (Equals(visualLowerPrice, value))
                {
                    return;
                }
                visualLowerPrice = value;
                NotifyOfPropertyChange(() => VisualLowerPrice);
            }
        }
        
        /// <inheritdoc cref="IHasCostSensitivity" />
        public double? VisualUpperPrice
        {
            get => visualUpperPrice;
            set
            {
                if (Equals(visualUpperPrice, value))
                {
                    return;
                }
                visualUpperPrice = value;
                NotifyOfPropertyChange(() => VisualUpperPrice);
            }
        }
        
        /// <summary>
        /// Visual VisualStdCostPerUnit for the UI.
        /// </summary>
        [DoNotSendToServer]
        public double? VisualStdCostPerUnit
        {
            // The only property here marked DoNotSendToServer. It has no non-visual counterpart in
            // this class.
            get => visualStdCostPerUnit;
            set
            {
                if (Equals(visualStdCostPerUnit, value))
                {
                    return;
                }
                visualStdCostPerUnit = value;
                NotifyOfPropertyChange(() => VisualStdCostPerUnit);
            }
        }

        /// <summary>
        /// Whether the material is available regarding the production site and costs of the material. 
        /// </summary> 
        public bool AvailableForSite
        {
            // Read by AvailableForSiteAndPrice only while AvailabilityEnabled is true, but read by
            // ActualAvailable regardless of AvailabilityEnabled.
            get => availableForSite;
            set
            {
                // Assigning the same flag returns before any of the seven dependent notifications.
                if (availableForSite == value)
                {
                    return;
                }
                availableForSite = value;
                // AvailableForSiteAndPrice is (not AvailabilityEnabled, or AvailableForSite and
                // not the sub-recipe flag) and not UnavailableByPrice. For example, with checking
                // enabled, site true, sub-recipe false and price false, the result is true.
                // Turning the site flag false makes it false.
                NotifyOfPropertyChange(() => AvailableForSiteAndPrice);
                NotifyOfPropertyChange(() => AvailableForOptimizer);
                // ActualAvailable is UserAvailable if set, otherwise AvailableForSite and not
                // UnavailableByPrice and not the sub-recipe flag. It reads this flag even when
                // AvailabilityEnabled is false.
                NotifyOfPropertyChange(() => ActualAvailable);
                // AvailableEnabledImage shows Ok or Cancel and AvailableDisabledImage shows the
                // available or unavailable disabled images, both chosen by ActualAvailable.
                // AvailableImage picks between the two by AvailabilityEnabled, so all three are
                // announced.
                NotifyOfPropertyChange(() => AvailableEnabledImage);
                NotifyOfPropertyChange(() => AvailableImage);
                NotifyOfPropertyChange(() => AvailableDisabledImage);
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => AvailableForSite);
            }
        }

        /// <summary>
        /// Whether a user registered the material as available.
        /// </summary>
        public bool? UserAvailable
        {
            get => userAvailable;
            set
            {
                // Nullable comparison: null versus false counts as a change, so explicitly
                // clearing a user choice or setting one over null always notifies.
                if (Equals(userAvailable, value))
                {
                    return;
                }
                userAvailable = value;
                // The user choice wins through ??. AvailableForOptimizer and ActualAvailable both
                // return UserAvailable whenever it is non-null, so false hides a material even
                // when site and price allow it. AvailableForSiteAndPrice does not read
                // UserAvailable and is therefore not announced.
                NotifyOfPropertyChange(() => AvailableForOptimizer);
                NotifyOfPropertyChange(() => ActualAvailable);
                NotifyOfPropertyChange(() => AvailableEnabledImage);
                NotifyOfPropertyChange(() => AvailableImage);
                NotifyOfPropertyChange(() => AvailableDisabledImage);
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => UserAvailable);
            }
        }

        /// <summary>
        /// Whether the material is unavailable by price.
        /// </summary>
        public bool UnavailableByPrice
        {
            get => unavailableByPrice;
            set
            {
                if (unavailableByPrice == value)
                {
                    return;
                }
                // Stored flag that vetoes both AvailableForSiteAndPrice and, when no user choice
                // exists, ActualAvailable.
                unavailableByPrice = value;
                // UnavailableByPrice applies even when availability checking is disabled. With
                // AvailabilityEnabled false, the site flag false and this flag true,
                // AvailableForSiteAndPrice is false.
                NotifyOfPropertyChange(() => AvailableForSiteAndPrice);
                NotifyOfPropertyChange(() => AvailableForOptimizer);
                NotifyOfPropertyChange(() => ActualAvailable);
                NotifyOfPropertyChange(() => AvailableEnabledImage);
                NotifyOfPropertyChange(() => AvailableImage);
                NotifyOfPropertyChange(() => AvailableDisabledImage);
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => UnavailableByPrice);
            }
        }

        /// <summary>
        /// Whether the material is acutally available regarding production site and cost of material. 
        /// </summary>
        [JsonIgnore]
        public bool AvailableForSiteAndPrice => (!AvailabilityEnabled || (AvailableForSite && !UnavailableBecauseGeneralSubRecipeInCustomerRecipe)) && !UnavailableByPrice;

        /// <summary>
        /// Whether the material is available for optimization.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public bool AvailableForOptimizer => UserAvailable ?? AvailableForSiteAndPrice;

        /// <summary>
        /// Whether the material is availablefrom user, site, price or unavailable because of GeneralSubRecipeInCustomerRecipe.
        /// </summary>
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public bool ActualAvailable => UserAvailable ?? (AvailableForSite && !UnavailableByPrice && !UnavailableBecauseGeneralSubRecipeInCustomerRecipe);

        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [ProtectedField]
        public bool AvailabilityEnabled
        {
            get => availabilityEnabled;
            set
            {
                if (availabilityEnabled == value)
                {
                    return;
                }
                // Protected field that switches whether the site and sub-recipe flags count toward
                // AvailableForSiteAndPrice.
                availabilityEnabled = value;
                // ActualAvailable does not read AvailabilityEnabled, so it and the two image
                // variants are not announced here. Only AvailableForSiteAndPrice,
                // AvailableForOptimizer, AvailableImage, which chooses between the variants, and
                // AvailableToken, which tests this flag, are announced. For example, with the flag
                // false, the site flag false, no user choice and no price veto, the optimizer
                // still gets true while AvailableImage shows the unavailable disabled image.
                NotifyOfPropertyChange(() => AvailableForSiteAndPrice);
                NotifyOfPropertyChange(() => AvailableForOptimizer);
                NotifyOfPropertyChange(() => AvailableImage);
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => AvailabilityEnabled);
            }
        }
        
        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [ProtectedField]
        public bool UnavailableBecauseGeneralSubRecipeInCustomerRecipe
        {
            get => unavailableBecauseGeneralSubRecipeInCustomerRecipe;
            set
            {
                if (unavailableBecauseGeneralSubRecipeInCustomerRecipe == value)
                {
                    return;
                }
                // Protected field that blocks availability both in AvailableForSiteAndPrice, while
                // checking is enabled, and in ActualAvailable, whenever no user choice is set.
                unavailableBecauseGeneralSubRecipeInCustomerRecipe = value;
                // Every availability-derived property reads this flag directly or through
                // ActualAvailable, so the full set is announced, matching the AvailableForSite
                // setter.
                NotifyOfPropertyChange(() => AvailableForSiteAndPrice);
                NotifyOfPropertyChange(() => AvailableForOptimizer);
                NotifyOfPropertyChange(() => ActualAvailable);
                NotifyOfPropertyChange(() => AvailableEnabledImage);
                NotifyOfPropertyChange(() => AvailableImage);
                NotifyOfPropertyChange(() => AvailableDisabledImage);
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => UnavailableBecauseGeneralSubRecipeInCustomerRecipe);
            }
        }

        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [JsonIgnore]
        public NorrorelImage AvailableImage => AvailabilityEnabled ? AvailableEnabledImage : AvailableDisabledImage;

        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public NorrorelImage AvailableEnabledImage => ActualAvailable ? (NorrorelImage) NorrorelImage.Ok : NorrorelImage.Cancel;

        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Available))]
        public NorrorelImage AvailableDisabledImage => ActualAvailable ? (NorrorelImage) BestmixImage.AvailableDisabled : BestmixImage.UnAvailableDisabled;

        /// <inheritdoc cref="IHasRestrictionSensitivity" />
        [JsonIgnore]
        public NorrorelTranslateToken AvailableToken
        {
            get
            {
                // ActualAvailable is tested first, so a user choice of true, or site availability
                // without price or sub-recipe blocks, always yields the available token.
                if (ActualAvailable)
                {
                    return BestmixToken.Field_Available;
                }
                // This token does not consult AvailableForOptimizer. For example, with
                // availability checking disabled, a material that is not actually available and
                // not product-only gets the used-by-optimization token, even if UserAvailable
                // false also excludes it from the optimizer.
                if (!AvailabilityEnabled && !IsProductOnlyMaterial)
                {
                    return BestmixToken.Field_UnAvailable_UsedByOptimization;
                }
                // Remaining cases: checking is enabled, or the material is product-only, and
                // ActualAvailable is false.
                return BestmixToken.Field_UnAvailable;
            }
        }

        /// <inheritdoc cref="IProductOnlyMaterial" />
        [JsonIgnore]
        public bool IsProductOnlyMaterial
        {
            // Not serialized, but it has a public setter. AvailableToken is the only member here
            // that reads it.
            get => isProductOnlyMaterial;
            set
            {
                if (isProductOnlyMaterial == value)
                {
                    return;
                }
                isProductOnlyMaterial = value;
                // AvailableToken tests this flag when choosing between its two unavailable tokens,
                // so it is announced first.
                NotifyOfPropertyChange(() => AvailableToken);
                NotifyOfPropertyChange(() => IsProductOnlyMaterial);
            }
        }
        
        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public bool IsHistoricalProduct => IsProduct && !IsActiveProduct;

        /// <summary>
        /// Ingredients, recipes and product masters, and products that are not historical.
        /// </summary>
        [JsonIgnore]
        public bool IsActiveIngredientRecipeOrProduct => (IsIngredient || IsRecipeBase) && !IsHistoricalProduct;

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        public string EnzymeTypeName
        {
            // Null reads as "Unknown". EnzymeType, IsEnzyme, IsPhytase and IsEnzymeOnInclusionRate
            // all derive from this reported name through the EnzymeType lookups.
            get => enzymeTypeName ?? "Unknown";
            set
            {
                // Compares the raw field, not the getter's result. Assigning "Unknown" over null
                // therefore counts as a change and raises all five notifications, although the
                // getter returns the same text before and after.
                if (string.Equals(enzymeTypeName, value))
                {
                    return;
                }
                enzymeTypeName = value;
                NotifyOfPropertyChange(() => EnzymeType);
                NotifyOfPropertyChange(() => IsEnzyme);
                NotifyOfPropertyChange(() => IsPhytase);
                NotifyOfPropertyChange(() => IsEnzymeOnInclusionRate);
                NotifyOfPropertyChange(() => EnzymeTypeName);
            }
        }
        
        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public EnzymeType EnzymeType => NorrorelEnums.EnzymeType.GetByName(EnzymeTypeName);

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public bool IsEnzyme => NorrorelEnums.EnzymeType.IsEnzyme(EnzymeType);

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public bool IsPhytase => NorrorelEnums.EnzymeType.IsPhytase(EnzymeType);

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public bool IsEnzymeOnInclusionRate => NorrorelEnums.EnzymeType.IsEnzymeOnInclusionRate(EnzymeType);

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        public EnzymeModel EnzymeModel
        {
            // The static Equals calls EnzymeModel's own Equals on non-null values, so a model that
            // compares equal is not stored and the old instance is kept.
            get => enzymeModel;
            set
            {
                if (Equals(enzymeModel, value))
                {
                    return;
                }
                enzymeModel = value;
                NotifyOfPropertyChange(() => EnzymeModel);
            }
        }

        /// <inheritdoc cref="IHasMaterialConstraint"/>
        [JsonIgnore]
        public Formula Formula
        {
            get => formula;
            set
            {
                // Uses the static Equals, so a formula equal to the current one leaves the stored
                // instance and raises nothing.
                if (Equals(formula, value))
                {
                    return;
                }
                formula = value;
                // GetFromCacheOrTemp can return this formula when Id is not positive, so Material,
                // Code and MaterialDescription are announced even though Id and the type name did
                // not change.
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => Formula);
            }
        }

        /// <summary>
        /// Will look up in the list objects, based on the MaterialTypeName and Id, but if Id is 0, then it checks the formula and the clone source.
        /// </summary>
        /// <param name="materialType">The type of the material to look up in the list objects.</param>
        /// <param name="id">The id of the material to look up in the list objects.</param>
        /// <returns>A IMaterial entity, based on the criteria, or null.</returns>
        private IMaterial GetFromCacheOrTemp(NorrorelDomainType materialType, int id)
        {
            // Positive ids are resolved through the list objects of the material type's
            // ListObjectType. The as cast yields null when the found object is not an IMaterial.
            // Zero and negative ids fall through to the formula and clone checks.
            if (id > 0)
            {
                return GetListObject(materialType.ListObjectType, id) as IMaterial;
            }

            // Compares Formula.Id with the Id property, not the id parameter, which is the same
            // value when called from Material. For example, a new constraint with Id 0 and an
            // attached formula whose Id is 0 returns that formula.
            if (Formula != null && Formula.Id == Id)
            {
                return Formula;
            }


            // CloneFromId is nullable, so a null or non-positive value fails this test. For
            // example, Id 0, no matching formula and CloneFromId 17 looks up material 17 of the
            // same material type.
            if (CloneFromId > 0)
            {
                return GetListObject(materialType.ListObjectType, CloneFromId) as IMaterial;
            }
            
            // A null result makes Code and MaterialDescription null, and GetConstraintDetailInfo
            // then yields only its " - " separator unless an overrule is set.
            return null;
        }

        /// <summary>
        /// Id if it is an Ingredient, otherwise int.MinValue.
        /// </summary>
        [JsonIgnore]
        public int IngredientId => MaterialTypeName == BestmixDomainType.Ingredient.Name ? Id : int.MinValue;
        
        /// <summary>
        /// The Ingredient Overlay Description of the ingredient.
        /// </summary>
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get => ingredientOverlayDescription;
            set
            {
                // Ordinal comparison with nulls equal, so replacing null with an empty string
                // counts as a change.
                if (string.Equals(ingredientOverlayDescription, value))
                {
                    return;
                }
                ingredientOverlayDescription = value;
                // MaterialDescription uses this text only when MaterialTypeName equals the
                // Ingredient name and the text is not null or whitespace. Otherwise it casts
                // Material to IHasDescription and reads DescriptionText, and that explicit cast
                // throws if a non-null Material lacks the interface. For example, an overlay of "
                // " on an ingredient falls back to the material's own description.
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }
        
        /// <summary>
        /// The description of the material. If the material Type is Ingredient, then IngredientOverlayDescription is tried first.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription => MaterialTypeName != BestmixDomainType.Ingredient.Name ? ((IHasDescription) Material)?.DescriptionText : string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? ((IHasDescription) Material)?.DescriptionText : IngredientOverlayDescription;

        /// <inheritdoc cref="IHasCloneFromId" />
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get => cloneFromId;
            set
            {
                // Lifted == on nullable ints: null equals null, and null versus 0 is a change.
                if (cloneFromId == value)
                {
                    return;
                }
                cloneFromId = value;
                // GetFromCacheOrTemp falls back to this clone source when Id is not positive and
                // no matching formula is attached, so the material-derived properties are
                // announced.
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => CloneFromId);
            }
        }

        /// <inheritdoc cref="IHasProductIdAtSave" />
        [DatabaseField]
        [JsonProperty("PIDAS")]
        public int? ProductIdAtSave
        {
            get => productIdAtSave;
            set
            {
                // Nullable Equals treats two nulls as equal and null versus any number as
                // different, matching the other nullable setters.
                if (productIdAtSave.Equals(value))
                {
                    return;
                }
                productIdAtSave = value;
                NotifyOfPropertyChange(() => ProductIdAtSave);
            }
        }

        /// <inheritdoc cref="IHasGetConstraintDetailInfo" />
        public string ConstraintDetailInfoOverrule
        {
            // GetConstraintDetailInfo returns this text whenever it is non-null, including an
            // empty string, because it falls back only on null through ??.
            get => constraintDetailInfoOverrule;
            set
            {
                // Ordinal comparison with nulls equal. The text is not serialized under a JSON
                // name or marked as a database field here.
                if (string.Equals(constraintDetailInfoOverrule, value))
                {
                    return;
                }
                constraintDetailInfoOverrule = value;
                // Without an overrule, GetConstraintDetailInfo concatenates Code, " - " and
                // Material's DescriptionOrNoDescription. Null parts become empty strings in the
                // concatenation, so Code "C1" with description "Desc" gives "C1 - Desc", and an
                // unresolved material gives " - ".
                NotifyOfPropertyChange(() => ConstraintDetailInfoOverrule);
            }
        }

        /// <inheritdoc cref="IHasGetConstraintDetailInfo" />
        public string GetConstraintDetailInfo() => ConstraintDetailInfoOverrule ?? Code + " - " + Material?.DescriptionOrNoDescription;
    }
}
