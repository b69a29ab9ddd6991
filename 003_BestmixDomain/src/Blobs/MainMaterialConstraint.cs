using System;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Represents a constraint for a material (ingredient, recipe base or product) in a formula , which restricts the use of the material according to its main data.
    /// </summary>
    /// <remarks>Main material constraints can only be placed on ingredients that are not part of a recipe (except the recipe base).</remarks>
    public class MainMaterialConstraint : BlobValue, IHasMaterialConstraint, IHasUseMinMaxLowerUpperLimit, IHasMinMaxLowerUpperLimit, IHasMinMax,
        IHasMaterialConstraintsDecoration, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, IHasCloneFromId
    {
        /// <summary>
        /// The material id, MaterialTypeName, IsConcentrate, FormulaId and FormulaTypeName together
        /// make up DomainKey, so each of their setters raises a change for DomainKey as well as for
        /// itself.
        /// </summary>
        private int id;
        private string materialTypeName;
        private bool isConcentrate;
        private int formulaId;
        private string formulaTypeName;
        /// <summary>
        /// Each stored limit has a Visual counterpart. The Visual values carry no JsonProperty or
        /// DatabaseField attribute, and nothing here copies between the two kinds.
        /// </summary>
        private double? _Minimum;
        private double? _VisualMinimum;
        private double? _Maximum;
        private double? _VisualMaximum;
        private double? _RootMinimum;
        private double? _VisualRootMinimum;
        private double? _RootMaximum;
        private double? _VisualRootMaximum;
        private double? _LowerLimit;
        private double? _VisualLowerLimit;
        private double? _UpperLimit;
        private double? _VisualUpperLimit;
        private string constraintTypeName;
        private int? cloneFromId;

        /// <inheritdoc />
        public override string DomainKey => OverwritableObject.CreateDomainKey(Id, MaterialTypeName, IsConcentrate, FormulaId, FormulaTypeName);

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMaterialConstraint"/> class.
        /// </summary>
        public MainMaterialConstraint()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMaterialConstraint"/> class.
        /// </summary>
        /// <param name="materialTypeName">Name of the type of the material.</param>
        /// <param name="id">The material id.</param>
        /// <param name="isConcentrate">Determines if the material is taken into account as a complete ingredient, or if only the concentrate is considered.</param>
        /// <param name="formulaTypeName">Name of the type of the formula.</param>
        /// <param name="formulaId">The formula id.</param>
        /// <remarks>Main Material Constraints (MMCs for short) can only be placed on ingredients that are not part of a recipe (except the recipe base). Therefore valid material types names are: <see cref="NorrorelDomainType.Ingredient"/>,
        /// <see cref="NorrorelDomainType.RecipeBase"/>, <see cref="NorrorelDomainType.ProductMaster"/> and <see cref="NorrorelDomainType.Product"/>. Please note: Product ingredients are not allowed as a MMC.
        /// <para />
        /// Valid formula type names for MMCs are: <see cref="NorrorelDomainType.Recipe" />, <see cref="NorrorelDomainType.ProductMaster" /> and <see cref="NorrorelDomainType.Product" />.
        /// <para />
        /// <i><b>Note:</b> Ingredients can use MMCs, but the MMC will only be valid if the <see cref="Domain.ListObjects.Formulas.ListRecipe"/>, that uses this ingredient, uses the MMC too.</i></remarks>
        public MainMaterialConstraint(string materialTypeName, int id, bool isConcentrate, string formulaTypeName, int formulaId)
        {
            // Id and MaterialTypeName are set together through SetMaterial, so the two halves of
            // the material identity are assigned in one step.
            SetMaterial(id, materialTypeName);
            IsConcentrate = isConcentrate;
            FormulaTypeName = formulaTypeName;
            FormulaId = formulaId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainMaterialConstraint"/> class.
        /// </summary>
        /// <param name="materialTypedId">The material's typed id.</param>
        /// <param name="isConcentrate">Determines if the material is taken into account as a complete ingredient, or if only the concentrate is considered.</param>
        /// <param name="formulaTypedId">The formula's typed id.</param>
        /// <remarks>Main Material Constraints (MMCs for short) can only be placed on ingredients that are not part of a recipe (except the recipe base). Therefore valid material domain types are: <see cref="NorrorelDomainType.Ingredient"/>,
        /// <see cref="NorrorelDomainType.RecipeBase"/>, <see cref="NorrorelDomainType.ProductMaster"/> and <see cref="NorrorelDomainType.Product"/>. Please note: Product ingredients are not allowed as a MMC.
        /// <para />
        /// Valid formula domain types for MMCs are: <see cref="NorrorelDomainType.Recipe" />, <see cref="NorrorelDomainType.ProductMaster" /> and <see cref="NorrorelDomainType.Product" />.
        /// <para />
        /// <i><b>Note:</b> Ingredients can use MMCs, but the MMC will only be valid if the <see cref="Domain.ListObjects.Formulas.ListRecipe"/>, that uses this ingredient, uses the MMC too.</i></remarks>
        public MainMaterialConstraint(NorrorelTypedId materialTypedId, bool isConcentrate, NorrorelTypedId formulaTypedId)
        {
            // This builds the same key fields as the name-and-id constructor, but reads them from
            // typed ids. Find relies on this to produce a DomainKey it can look up.
            SetMaterial(materialTypedId.Id, materialTypedId.DomainTypeName);
            IsConcentrate = isConcentrate;
            FormulaTypeName = formulaTypedId.DomainTypeName;
            FormulaId = formulaTypedId.Id;
        }

        /// <summary>
        /// Sets the material's id and material domain type name.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="materialTypeName">Name of the type of the material.</param>
        /// <remarks><b>Note:</b> Please don't use this method if the material type is not already known.</remarks>
        public void SetMaterial(int id, string materialTypeName)
        {
            // Id is assigned before MaterialTypeName. Listeners notified by the Id change can
            // still see the old type name until the second assignment runs.
            this.Id = id;
            this.MaterialTypeName = materialTypeName;
        }

        /// <summary>
        /// Gets the domain type of the material.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType DomainType => MaterialType;

        #region IHasIntKey/IHasStringKey

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [DomainKeyField(1)]
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get => id;
            set
            {
                // Assigning an equal value returns early and raises no notifications. Any
                // dependent refresh must therefore come from an actual change.
                if (id == value) return;
                id = value;
                // Material and MaterialTypedId are computed from Id, so they have to be announced
                // here too or bound views would keep stale values.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        #region Material

        /// <inheritdoc cref="IHasMaterialTypeName.MaterialTypeName" />
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        [DatabaseField]
        [FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName
        {
            get => materialTypeName;
            set
            {
                // This is an ordinal, case-sensitive comparison. Two names that differ only in
                // case count as a change and give a different DomainKey.
                if (string.Equals(materialTypeName, value)) return;
                materialTypeName = value;
                // Every type-derived property reads MaterialTypeName, so all of them are
                // refreshed. A new derived flag must be added to this list.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(DomainType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsIngredient));
                NotifyOfPropertyChange(nameof(IsRecipe));
                NotifyOfPropertyChange(nameof(IsRecipeBase));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(IsProductMaster));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }


        /// <inheritdoc cref="IHasMaterialConstraint.IsConcentrate" />
        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        [JsonProperty("C")]
        [DatabaseField]
        [FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get => isConcentrate;
            set
            {
                // IsConcentrate is part of DomainKey, so the same material and formula can hold
                // one constraint for the whole ingredient and another for its concentrate.
                if (isConcentrate == value) return;
                isConcentrate = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(IsConcentrate));
            }
        }

        #endregion

        #region Formula

        /// <inheritdoc cref="IHasMaterialConstraint.FormulaId" />
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("FId")]
        public int FormulaId
        {
            get => formulaId;
            set
            {
                // FormulaId feeds the key and the formula lookups. The collection's WithoutEmpty
                // also treats a value of 0 or less as an empty record.
                if (formulaId == value) return;
                formulaId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                // Recipe, ProductMaster and Product each look up by FormulaId, so all three are
                // announced even though at most one of them applies.
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(FormulaId));
            }
        }


        /// <inheritdoc cref="IHasMaterialConstraint.FormulaTypeName" />
        [ProtectedField]
        [DatabaseField]
        [JsonProperty("FTN")]
        [EnumNameField(nameof(FormulaType))]
        public string FormulaTypeName
        {
            get => formulaTypeName;
            set
            {
                // A change of formula type can switch which of Recipe, ProductMaster or Product
                // returns an object, so all three are announced.
                if (string.Equals(formulaTypeName, value)) return;
                formulaTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(FormulaType));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(Product));
                NotifyOfPropertyChange(nameof(FormulaTypeName));
            }
        }


        /// <inheritdoc cref="IHasMaterialTypeName.MaterialType" />
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <inheritdoc cref="IHasMaterialTypeName.MaterialTypedId" />
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <inheritdoc cref="IHasMaterialConstraint.FormulaType" />
        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        /// <inheritdoc cref="IHasMaterialConstraint.FormulaTypedId" />
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, FormulaId);

        /// <summary>
        /// Gets a value indicating whether this instance is an ingredient.
        /// </summary>
        /// <value><c>true</c> if this instance is an ingredient; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        /// <summary>
        /// Gets a value indicating whether this instance is a recipe.
        /// </summary>
        /// <value><c>true</c> if this instance is a recipe; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        /// <summary>
        /// Gets a value indicating whether this instance is a recipe base.
        /// </summary>
        /// <value><c>true</c> if this instance is a recipe base; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        /// <summary>
        /// Gets a value indicating whether this instance is a product.
        /// </summary>
        /// <value><c>true</c> if this instance is a product; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        /// <summary>
        /// Gets a value indicating whether this instance is a product master.
        /// </summary>
        /// <value><c>true</c> if this instance is a product master; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        public bool IsProductMaster => DomainTypeHelper.IsProductMaster(MaterialTypeName);

        /// <inheritdoc cref="IHasMaterialTypeName.Material"/>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType.ListObjectType, Id) as IMaterial;

        /// <summary>
        /// Gets the formula for which the constraint is set.
        /// </summary>
        /// <value>The formula.</value>
        [JsonIgnore]
        public IMaterial Formula => null;

        /// <summary>
        /// Gets the recipe for which the constraint is set (can be <c>null</c> if the material is not a recipe or no recipe with this id exists).
        /// </summary>
        /// <value>The recipe.</value>
        [JsonIgnore]
        public Domain.ListObjects.Formulas.ListRecipe Recipe
            => DomainTypeHelper.IsRecipe(FormulaTypeName) ? GetListObject<Domain.ListObjects.Formulas.ListRecipe>(FormulaId, true) : null;

        /// <summary>
        /// Gets the product master for which the constraint is set (can be <c>null</c> if the material is not a product master or no product master with this id exists).
        /// </summary>
        /// <value>The product master.</value>
        [JsonIgnore]
        public Domain.ListObjects.ListProductMaster ProductMaster =>
            DomainTypeHelper.IsProductMaster(FormulaTypeName) ? GetListObject<Domain.ListObjects.ListProductMaster>(FormulaId, true) : null;

        /// <summary>
        /// Gets the product for which the constraint is set (can be <c>null</c> if the material is not a product or no product with this id exists).
        /// </summary>
        /// <value>The product.</value>
        [JsonIgnore]
        public Domain.ListObjects.Formulas.ListProduct Product =>
            DomainTypeHelper.IsProduct(FormulaTypeName) ? GetListObject<Domain.ListObjects.Formulas.ListProduct>(FormulaId, true) : null;

        /// <summary>
        /// Gets the material code.
        /// </summary>
        [JsonIgnore]
        public string Code => null;

        #endregion

        #endregion

        #region IHasMinMaxLowerUpperLimit

        /// <inheritdoc />
        [JsonProperty("Min")]
        [DatabaseField]
        [FieldToken("Field_Min")]
        public double? Minimum
        {
            // Minimum and Maximum are nullable, and no check here keeps Minimum at or below
            // Maximum. The same is true of the root and hard limit pairs.
            get => _Minimum;
            set
            {
                // Comparing two nullable doubles with == is true when both are null. A double.NaN
                // value never equals the stored value, so assigning NaN always raises a
                // notification.
                if (_Minimum == value) return;
                _Minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <inheritdoc />
        public double? VisualMinimum
        {
            get => _VisualMinimum;
            set
            {
                if (_VisualMinimum == value) return;
                _VisualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        /// <inheritdoc />
        [JsonProperty("Max")]
        [DatabaseField]
        [FieldToken("Field_Max")]
        public double? Maximum
        {
            get => _Maximum;
            set
            {
                if (_Maximum == value) return;
                _Maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        /// <inheritdoc />
        public double? VisualMaximum
        {
            get => _VisualMaximum;
            set
            {
                if (_VisualMaximum == value) return;
                _VisualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        /// <inheritdoc />
        [JsonProperty("RMin")]
        [DatabaseField]
        [FieldToken("Field_RootMin")]
        public double? RootMinimum
        {
            // RootMinimum and RootMaximum are stored and serialized under RMin and RMax,
            // separately from Minimum and Maximum.
            get => _RootMinimum;
            set
            {
                if (_RootMinimum == value) return;
                _RootMinimum = value;
                NotifyOfPropertyChange(nameof(RootMinimum));
            }
        }

        /// <inheritdoc />
        public double? VisualRootMinimum
        {
            get => _VisualRootMinimum;
            set
            {
                if (_VisualRootMinimum == value) return;
                _VisualRootMinimum = value;
                NotifyOfPropertyChange(nameof(VisualRootMinimum));
            }
        }

        /// <inheritdoc />
        [JsonProperty("RMax")]
        [DatabaseField]
        [FieldToken("Field_RootMax")]
        public double? RootMaximum
        {
            get => _RootMaximum;
            set
            {
                if (_RootMaximum == value) return;
                _RootMaximum = value;
                NotifyOfPropertyChange(nameof(RootMaximum));
            }
        }

        /// <inheritdoc />
        public double? VisualRootMaximum
        {
            get => _VisualRootMaximum;
            set
            {
                if (_VisualRootMaximum == value) return;
                _VisualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }

        /// <inheritdoc />
        [JsonProperty("LL")]
        [DatabaseField]
        [FieldToken("Field_LowerLimit")]
        public double? LowerLimit
        {
            // LowerLimit and UpperLimit are serialized as LL and UL. They are independent of the
            // Minimum and Maximum values.
            get => _LowerLimit;
            set
            {
                if (_LowerLimit == value) return;
                _LowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        /// <inheritdoc />
        public double? VisualLowerLimit
        {
            get => _VisualLowerLimit;
            set
            {
                if (_VisualLowerLimit == value) return;
                _VisualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        /// <inheritdoc />
        [JsonProperty("UL")]
        [DatabaseField]
        [FieldToken("Field_UpperLimit")]
        public double? UpperLimit
        {
            get => _UpperLimit;
            set
            {
                if (_UpperLimit == value) return;
                _UpperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        /// <inheritdoc />
        public double? VisualUpperLimit
        {
            get => _VisualUpperLimit;
            set
            {
                if (_VisualUpperLimit == value) return;
                _VisualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public int? LimitTypeId => null;

        #endregion

        #region IHasConstraintType

        /// <summary>
        /// Gets or sets the name of the constraint type.
        /// </summary>
        /// <value>The name of the constraint type.</value>
        [JsonProperty("ConstraintType")]
        [DatabaseField]
        [FieldToken("Field_ConstraintType")]
        public string ConstraintTypeName
        {
            get => constraintTypeName;
            set
            {
                // ConstraintType is derived from this name, so its change notification must be
                // raised whenever the name changes.
                if (string.Equals(constraintTypeName, value)) return;
                constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Describes the constraint type of the constraint.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // A null name reads as Amount. Because of this, a record with no stored constraint
            // type behaves as an amount constraint.
            get => ConstraintTypeName != null
                ? BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName)
                : BestmixFormulaMaterialConstraintType.Amount;
            set
            {
                // When the name is null and Amount is assigned, the comparison sees equal values
                // and leaves the name null. Amount is therefore never written out explicitly in
                // that case.
                if (Equals(ConstraintType, value)) return;
                // Assigning null clears the name, after which the getter reports Amount again.
                ConstraintTypeName = value?.Name;
                // This notification repeats the one that the ConstraintTypeName setter already
                // raises, so ConstraintType listeners may be told twice.
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        #endregion

        #region IHasUseMinMaxLowerUpperLimit

        /// <inheritdoc />
        [JsonIgnore]
        public bool Use => true;

        #endregion

        #region IHasCloneFromId

        /// <summary>
        /// Gets or sets the id of the template object from which this object is cloned.
        /// </summary>
        /// <remarks>Can be <c>null</c> if it's not a clone.</remarks>
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get => cloneFromId;
            set
            {
                // CloneFromId has JsonProperty but no DatabaseField attribute, unlike the limit
                // values.
                if (cloneFromId == value) return;
                cloneFromId = value;
                NotifyOfPropertyChange(nameof(CloneFromId));
            }
        }

        #endregion
    }
}
