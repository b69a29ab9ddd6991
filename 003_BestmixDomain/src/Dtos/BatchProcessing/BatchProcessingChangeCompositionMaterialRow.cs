/*
 * Holds one editable material row of a batch change-composition operation: the material being
 * changed, what replaces it, its constraint settings, its composition values and its result names.
 * Scalar state lives in private fields behind setters. Each setter returns early when the value is
 * unchanged; otherwise it raises a property-change notification for itself and for the computed
 * properties that read it, so bound views refresh values such as Material, Image and DomainKey.
 * Computed properties resolve list objects and domain types again on every read instead of caching
 * them. The two nested BlobValue classes carry the constraint data and composition values;
 * Newtonsoft.Json serializes them under "Values" and "CompValues", and [JsonIgnore] keeps derived
 * properties out of the JSON.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

// ReSharper disable ArrangeThisQualifier

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    /// <summary>
    /// Adds material identity, replacement choice, constraint and composition payloads, and
    /// validation text on top of the base row. For IDataErrorInfo it offers only an entity-level
    /// Error string.
    /// </summary>
    public class BatchProcessingChangeCompositionMaterialRow
        : BatchProcessingRowBase,
            INorrorelErrorInfo,
            System.ComponentModel.IDataErrorInfo,
            IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>,
            IHasImage
    {
        /// <summary>
        /// Explicit dirty flag. It shares its backing field with HasChanges, so setting it to true
        /// makes HasChanges true whatever the snapshot says. The guard compares through the getter,
        /// so assigning the same value again raises no notification.
        /// </summary>
        public bool IsRowChanged
        {
            get => _isChanged;
            set
            {
                if (IsRowChanged == value) return;
                this._isChanged = value;
                this.NotifyOfPropertyChange("IsRowChanged");
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as _isChanged OR (a snapshot exists AND
        /// it differs from the current JSON). With no snapshot taken, only the explicit flag
        /// counts. Once a snapshot exists, any difference in the serialized text marks the row as
        /// changed.
        /// </summary>
        [JsonIgnore]
        public override bool HasChanges => _isChanged || _originalSnapshot != null && _originalSnapshot != this.ToJson();

        /// <summary>
        /// Row identity is the composite domain key. Two rows with the same material id but
        /// different material types therefore get different ids.
        /// </summary>
        [JsonIgnore]
        public override string Id => DomainKey;

        /// <summary>
        /// Built from both MaterialId and MaterialTypeName. For that reason both setters raise
        /// DomainKey and Id; a new input to the key would need the same notifications.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => OverwritableObject.CreateDomainKey(MaterialId, MaterialTypeName);

        private int _recipeId;
        /// <summary>
        /// Raises Recipe before RecipeId, so bindings to the resolved recipe refresh along with the
        /// raw id.
        /// </summary>
        public int RecipeId
        {
            get => this._recipeId;
            set
            {
                if (this._recipeId == value) return;
                this._recipeId = value;
                this.NotifyOfPropertyChange("Recipe");
                this.NotifyOfPropertyChange("RecipeId");
            }
        }

        /// <summary>
        /// Looked up by id on every read. A changed RecipeId is reflected immediately, with no
        /// cached object to reset.
        /// </summary>
        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);

        private int _materialId;

        /// <summary>
        /// Part of the domain key. Customer, Status, Site, Version and FormulaMasterGuid all read
        /// through Material and store nothing, so each of them must be raised here. A new property
        /// derived from Material needs its name added both here and in the MaterialTypeName setter.
        /// </summary>
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => this._materialId;
            set
            {
                if (this._materialId == value) return;
                this._materialId = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Id");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("Customer");
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("Site");
                this.NotifyOfPropertyChange("Version");
                this.NotifyOfPropertyChange("FormulaMasterGuid");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("MaterialId");
            }
        }

        private string _materialTypeName;

        /// <summary>
        /// Kept as a name string; MaterialType is resolved from it. Besides the Material-derived
        /// names, it also raises the IsIngredient, IsRecipeBase, IsRecipe and IsProduct flags,
        /// which depend only on the type name. The comparison is ordinal, so a change in letter
        /// case alone counts as a change.
        /// </summary>
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(this._materialTypeName, value, StringComparison.Ordinal)) return;
                this._materialTypeName = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("Id");
                this.NotifyOfPropertyChange("MaterialType");
                this.NotifyOfPropertyChange("Material");
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("Customer");
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("Site");
                this.NotifyOfPropertyChange("Version");
                this.NotifyOfPropertyChange("FormulaMasterGuid");
                this.NotifyOfPropertyChange("IsIngredient");
                this.NotifyOfPropertyChange("IsRecipeBase");
                this.NotifyOfPropertyChange("IsRecipe");
                this.NotifyOfPropertyChange("IsProduct");
                this.NotifyOfPropertyChange("MaterialTypedId");
                this.NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        private bool _isConcentrate;

        /// <summary>
        /// Row-level flag, separate from the IsConcentrate values of the nested constraint and
        /// composition objects. Setting it does not touch either of them, and Newtonsoft.Json
        /// leaves it out of the row JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                if (_isConcentrate == value) return;
                _isConcentrate = value;
                this.NotifyOfPropertyChange("IsConcentrate");
            }
        }

        /// <summary>
        /// Resolved from MaterialTypeName on every read rather than stored.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Resolves the list object for the current type and id, then casts with as. An object that
        /// does not implement IMaterial yields null instead of an exception, and the Customer,
        /// Status, Site, Version and FormulaMasterGuid pass-throughs then return null as well.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, MaterialId) as IMaterial;

        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        private bool _materialAsActiveProduct;

        /// <summary>
        /// Affects only Image, which is why its setter raises Image. With the flag set, a product
        /// row takes its picture from the helper instead of the fixed product image.
        /// </summary>
        public bool MaterialAsActiveProduct
        {
            get => _materialAsActiveProduct;
            set
            {
                if (this._materialAsActiveProduct == value) return;
                this._materialAsActiveProduct = value;
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("MaterialAsActiveProduct");
            }
        }

        /// <summary>
        /// Product type with MaterialAsActiveProduct false gives the fixed Product image, without
        /// resolving Material. Product type with the flag true, or any non-product type, goes to
        /// the helper, which receives the resolved Material and may receive null.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsProduct && !MaterialAsActiveProduct)
                    return BestmixImage.Product;

                return FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
            }
        }

        /// <summary>
        /// Matches on type name, not object identity. The checks run Ingredient, Recipe,
        /// ActiveProduct, Product, and the first match wins. A null ReplaceByType, or any other
        /// type, falls through to NorrorelImage.None.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage ReplaceWithImage
        {
            get
            {
                if (ReplaceByType?.Name == BestmixDomainType.Ingredient.Name)
                    return BestmixImage.Ingredient;
                if (ReplaceByType?.Name == BestmixDomainType.Recipe.Name)
                    return BestmixImage.Recipe;
                if (ReplaceByType?.Name == BestmixDomainType.ActiveProduct.Name)
                    return BestmixImage.ActiveProduct;
                if (ReplaceByType?.Name == BestmixDomainType.Product.Name)
                    return BestmixImage.Product;
                return NorrorelImage.None;
            }
        }

        private string _replaceByTypeName;

        /// <summary>
        /// Chooses the kind of replacement. ReplaceWithImage, IsReplaceWithVersionReadonly and
        /// ReplaceWithAsActiveProduct all read it, so all three are raised. It is distinct from
        /// ReplaceByMaterialTypeName, which supplies the domain type used to resolve
        /// ReplaceWithMaterial.
        /// </summary>
        public string ReplaceByTypeName
        {
            get => this._replaceByTypeName;
            set
            {
                if (string.Equals(this._replaceByTypeName, value, StringComparison.Ordinal)) return;
                this._replaceByTypeName = value;
                this.NotifyOfPropertyChange("ReplaceByType");
                this.NotifyOfPropertyChange("ReplaceWithImage");
                this.NotifyOfPropertyChange("IsReplaceWithVersionReadonly");
                this.NotifyOfPropertyChange("ReplaceWithAsActiveProduct");
                this.NotifyOfPropertyChange("ReplaceByTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType ReplaceByType
        {
            get => NorrorelDomainType.GetByName(ReplaceByTypeName);
            set
            {
                if (Equals(ReplaceByType, value)) return;
                ReplaceByTypeName = value?.Name;
                this.NotifyOfPropertyChange("ReplaceWithImage");
                this.NotifyOfPropertyChange("ReplaceByType");
            }
        }

        private string _replaceByMaterialTypeName;

        /// <summary>
        /// Supplies the domain type that, together with ReplaceWithMaterialId, resolves
        /// ReplaceWithMaterial. Every property computed from that pair is raised here.
        /// </summary>
        public string ReplaceByMaterialTypeName
        {
            get => this._replaceByMaterialTypeName;
            set
            {
                if (string.Equals(this._replaceByMaterialTypeName, value, StringComparison.Ordinal)) return;
                this._replaceByMaterialTypeName = value;
                this.NotifyOfPropertyChange("ReplaceByMaterialType");
                this.NotifyOfPropertyChange("ReplaceWithMaterial");
                this.NotifyOfPropertyChange("ReplaceWithDisplayValue");
                this.NotifyOfPropertyChange("ReplaceWithFormulaMasterGuid");
                this.NotifyOfPropertyChange("ReplaceWithMaterialTypedId");
                this.NotifyOfPropertyChange("ReplaceByMaterialTypeName");
            }
        }

        /// <summary>
        /// Object view over ReplaceByMaterialTypeName. Only the name is stored, so a null value
        /// clears it.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType ReplaceByMaterialType
        {
            get => NorrorelDomainType.GetByName(ReplaceByMaterialTypeName);
            set
            {
                if (Equals(ReplaceByMaterialType, value)) return;
                ReplaceByMaterialTypeName = value?.Name;
                this.NotifyOfPropertyChange("ReplaceWithMaterial");
                this.NotifyOfPropertyChange("ReplaceWithDisplayValue");
                this.NotifyOfPropertyChange("ReplaceWithFormulaMasterGuid");
                this.NotifyOfPropertyChange("ReplaceWithMaterialTypedId");
                this.NotifyOfPropertyChange("ReplaceByMaterialType");
            }
        }

        private int? _replaceWithMaterialId;

        /// <summary>
        /// Null means no replacement has been chosen. It keeps IsReplaceWithVersionReadonly true
        /// and makes ReplaceWithMaterial resolve with a null id.
        /// </summary>
        public int? ReplaceWithMaterialId
        {
            get => this._replaceWithMaterialId;
            set
            {
                if (Nullable.Equals(this._replaceWithMaterialId, value)) return;
                this._replaceWithMaterialId = value;
                this.NotifyOfPropertyChange("ReplaceWithMaterial");
                this.NotifyOfPropertyChange("ReplaceWithDisplayValue");
                this.NotifyOfPropertyChange("ReplaceWithFormulaMasterGuid");
                this.NotifyOfPropertyChange("IsReplaceWithVersionReadonly");
                this.NotifyOfPropertyChange("ReplaceWithMaterialTypedId");
                this.NotifyOfPropertyChange("ReplaceWithMaterialId");
            }
        }

        /// <summary>
        /// Returned as a plain IListObject, not cast to IMaterial. Callers test it for interfaces
        /// such as IHasDisplayValue or IHasFormulaMasterGuid.
        /// </summary>
        [JsonIgnore]
        public IListObject ReplaceWithMaterial => GetListObject(ReplaceByMaterialType, ReplaceWithMaterialId);

        /// <summary>
        /// Always looked up as a Product by ReplaceWithProductId, independently of
        /// ReplaceByMaterialType.
        /// </summary>
        [JsonIgnore]
        public IListObject ReplaceWithProduct => GetListObject(BestmixDomainType.Product, ReplaceWithProductId);

        /// <summary>
        /// The product takes precedence. If ReplaceWithProductId resolves to an object with a
        /// display value, that text is used. Otherwise the replacement material's display value is
        /// used, and the result is null when neither resolves or implements IHasDisplayValue.
        /// Example: with both a product and a material set, the product's text is shown.
        /// </summary>
        [JsonIgnore]
        public string ReplaceWithDisplayValue => (ReplaceWithProduct as IHasDisplayValue)?.DisplayValue ??
                                                 (ReplaceWithMaterial as IHasDisplayValue)?.DisplayValue;

        private int? _replaceWithVersion;

        /// <summary>
        /// Marked [JsonIgnore], so Newtonsoft.Json leaves it out when the row is serialized.
        /// </summary>
        [JsonIgnore]
        public int? ReplaceWithVersion
        {
            get => this._replaceWithVersion;
            set
            {
                if (Nullable.Equals(this._replaceWithVersion, value)) return;
                this._replaceWithVersion = value;
                this.NotifyOfPropertyChange("ReplaceWithVersion");
            }
        }

        private IList<ListProduct> _replaceWithVersionLinkedProducts;

        /// <summary>
        /// The setter compares list references. Adding to or removing from the current list raises
        /// nothing; assign a new list to refresh bindings.
        /// </summary>
        [JsonIgnore]
        public IList<ListProduct> ReplaceWithVersionLinkedProducts
        {
            get => this._replaceWithVersionLinkedProducts;
            set
            {
                if (Equals(this._replaceWithVersionLinkedProducts, value)) return;
                this._replaceWithVersionLinkedProducts = value;
                this.NotifyOfPropertyChange("ReplaceWithVersionLinkedProducts");
            }
        }

        /// <summary>
        /// The version is editable only when the replace type is Product and a replacement id is
        /// chosen. Examples: Product with id 5 gives false; Product with a null id gives true;
        /// Recipe with id 5 gives true. Both the ReplaceByTypeName and ReplaceWithMaterialId
        /// setters raise this property.
        /// </summary>
        [JsonIgnore]
        public bool IsReplaceWithVersionReadonly =>
            ReplaceByTypeName != BestmixDomainType.Product.Name || ReplaceWithMaterialId is null;

        /// <summary>
        /// Name comparison only, so a null ReplaceByTypeName gives false.
        /// </summary>
        [JsonIgnore]
        public bool ReplaceWithAsActiveProduct => ReplaceByTypeName == BestmixDomainType.ActiveProduct.Name;

        /// <summary>
        /// Pairs the type name with the non-null MaterialId.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// Built from the resolved type object and the nullable id. MaterialTypedId instead passes
        /// the type name and a non-null id.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId ReplaceWithMaterialTypedId => NorrorelTypedId.Create(ReplaceByMaterialType, ReplaceWithMaterialId);

        /// <summary>
        /// Like Status, Site, Version and FormulaMasterGuid below, holds no state. It is refreshed
        /// only through the notifications raised by the MaterialId and MaterialTypeName setters.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore]
        public ListStatus Status => (Material as IHasStatus)?.Status;

        [JsonIgnore]
        public ListSite Site => (Material as IHasSite)?.Site;

        /// <summary>
        /// Reads DisplayVersion from a material that implements IHasVersion, and null otherwise.
        /// </summary>
        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.DisplayVersion;

        [JsonIgnore]
        public Guid? FormulaMasterGuid => (Material as IHasFormulaMasterGuid)?.FormulaMasterGuid;

        /// <summary>
        /// Taken from the replacement material, not from ReplaceWithProduct.
        /// </summary>
        [JsonIgnore]
        public Guid? ReplaceWithFormulaMasterGuid => (ReplaceWithMaterial as IHasFormulaMasterGuid)?.FormulaMasterGuid;

        private bool _takeOverAmount;

        public bool TakeOverAmount
        {
            get => _takeOverAmount;
            set
            {
                if (_takeOverAmount == value) return;
                _takeOverAmount = value;
                this.NotifyOfPropertyChange("TakeOverAmount");
            }
        }

        private BestmixFormulaMaterialConstraintType _constraintType;

        /// <summary>
        /// Row-level copy filled by the MaterialConstraint setter. Newtonsoft.Json writes the
        /// constraint straight into its private field, bypassing that setter, so after
        /// deserialization this copy keeps its previous value until MaterialConstraint is assigned
        /// through the property.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get => _constraintType;
            set
            {
                if (Equals(_constraintType, value)) return;
                _constraintType = value;
                this.NotifyOfPropertyChange("ConstraintType");
            }
        }

        private string _possibleConstraintTypesFilterValue;

        public string PossibleConstraintTypesFilterValue
        {
            get => this._possibleConstraintTypesFilterValue;
            set
            {
                if (string.Equals(this._possibleConstraintTypesFilterValue, value, StringComparison.Ordinal)) return;
                this._possibleConstraintTypesFilterValue = value;
                this.NotifyOfPropertyChange("PossibleConstraintTypesFilterValue");
            }
        }

        /// <summary>
        /// JsonProperty on the private field makes Newtonsoft.Json read and write the field
        /// directly under the name "Values", without the setter's notifications.
        /// </summary>
        [JsonProperty("Values")]
        private ChangeCompositionMaterialConstraint _materialConstraint;

        /// <summary>
        /// Order matters: store the field, raise TranslatedConstraintType (its getter reads this
        /// object), raise MaterialConstraint, then copy the constraint's type. A null constraint
        /// sets ConstraintType to null. A constraint with no ConstraintTypeName yields
        /// AmountRecipe, the nested getter's default.
        /// </summary>
        public ChangeCompositionMaterialConstraint MaterialConstraint
        {
            get => _materialConstraint;
            set
            {
                if (Equals(_materialConstraint, value)) return;
                this._materialConstraint = value;
                this.NotifyOfPropertyChange("TranslatedConstraintType");
                this.NotifyOfPropertyChange("MaterialConstraint");
                ConstraintType = this._materialConstraint?.ConstraintType;
            }
        }

        private ChangeCompositionValue _compositionValue;

        /// <summary>
        /// Serialized under the name "CompValues" through this property.
        /// </summary>
        [JsonProperty("CompValues")]
        public ChangeCompositionValue CompositionValue
        {
            get => this._compositionValue;
            set
            {
                if (Equals(this._compositionValue, value)) return;
                this._compositionValue = value;
                this.NotifyOfPropertyChange("CompositionValue");
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey,
                MaterialConstraint?.ConstraintTypeName);
            set
            {
                if (Equals(TranslatedConstraintType, value)) return;
                MaterialConstraint.ConstraintType = value;
                this.NotifyOfPropertyChange("TranslatedConstraintType");
            }
        }

        private string _translatedEnumKey;

        /// <summary>
        /// Passed to the tracker by TranslatedConstraintType, so its setter raises that property
        /// too.
        /// </summary>
        public string TranslatedEnumKey
        {
            get => this._translatedEnumKey;
            set
            {
                if (string.Equals(this._translatedEnumKey, value, StringComparison.Ordinal)) return;
                this._translatedEnumKey = value;
                this.NotifyOfPropertyChange("TranslatedConstraintType");
                this.NotifyOfPropertyChange("TranslatedEnumKey");
            }
        }

        private string _error;

        /// <summary>
        /// Entity-level message for IDataErrorInfo, set through SetEntityError or directly.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => this._error;
            set
            {
                if (string.Equals(this._error, value, StringComparison.Ordinal)) return;
                this._error = value;
                this.NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Returns null for every column. IDataErrorInfo consumers never see per-column errors;
        /// only Error carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Copies the token's translated text into Error. The token is dereferenced, so it must not
        /// be null. Text identical to the current Error raises no notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        private string _alternateChangeCompositionResultName;

        public string AlternateChangeCompositionResultName
        {
            get => this._alternateChangeCompositionResultName;
            set
            {
                if (string.Equals(this._alternateChangeCompositionResultName, value, StringComparison.Ordinal)) return;
                this._alternateChangeCompositionResultName = value;
                this.NotifyOfPropertyChange("AlternateChangeCompositionResultName");
            }
        }

        private string _changeCompositionResultName;

        /// <summary>
        /// ChangeCompositionResult is parsed from this name, so both are raised.
        /// </summary>
        public string ChangeCompositionResultName
        {
            get => this._changeCompositionResultName;
            set
            {
                if (string.Equals(this._changeCompositionResultName, value, StringComparison.Ordinal)) return;
                this._changeCompositionResultName = value;
                this.NotifyOfPropertyChange("ChangeCompositionResult");
                this.NotifyOfPropertyChange("ChangeCompositionResultName");
            }
        }

        private string _changeCompositionResultNameBefore;

        /// <summary>
        /// Kept as a plain string; no property here is derived from it.
        /// </summary>
        public string ChangeCompositionResultNameBefore
        {
            get => this._changeCompositionResultNameBefore;
            set
            {
                if (string.Equals(this._changeCompositionResultNameBefore, value, StringComparison.Ordinal)) return;
                this._changeCompositionResultNameBefore = value;
                this.NotifyOfPropertyChange("ChangeCompositionResultNameBefore");
            }
        }

        /// <summary>
        /// Parsed from ChangeCompositionResultName on every read.
        /// </summary>
        [JsonIgnore]
        public BestmixChangeCompositionResult ChangeCompositionResult =>
            NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);

        private int? _replaceWithProductId;

        /// <summary>
        /// Independent of ReplaceWithMaterialId. It raises ReplaceWithDisplayValue because a
        /// resolved product takes precedence there.
        /// </summary>
        public int? ReplaceWithProductId
        {
            get => this._replaceWithProductId;
            set
            {
                if (Nullable.Equals(this._replaceWithProductId, value)) return;
                this._replaceWithProductId = value;
                this.NotifyOfPropertyChange("ReplaceWithProduct");
                this.NotifyOfPropertyChange("ReplaceWithDisplayValue");
                this.NotifyOfPropertyChange("ReplaceWithProductId");
            }
        }

        private bool _isMaterialInvalid;

        public bool IsMaterialInvalid
        {
            get => this._isMaterialInvalid;
            set
            {
                if (this._isMaterialInvalid == value) return;
                this._isMaterialInvalid = value;
                this.NotifyOfPropertyChange("IsMaterialInvalid");
            }
        }

        private bool _isQuantityCheckedInTemplate;

        /// <summary>
        /// One of the two inputs of IsReadOnlyQuantity, which is raised here.
        /// </summary>
        public bool IsQuantityCheckedInTemplate
        {
            get => this._isQuantityCheckedInTemplate;
            set
            {
                if (this._isQuantityCheckedInTemplate == value) return;
                this._isQuantityCheckedInTemplate = value;
                this.NotifyOfPropertyChange("IsReadOnlyQuantity");
                this.NotifyOfPropertyChange("IsQuantityCheckedInTemplate");
            }
        }

        private bool _isReadOnlyComposition;

        /// <summary>
        /// The other input of IsReadOnlyQuantity.
        /// </summary>
        public bool IsReadOnlyComposition
        {
            get => this._isReadOnlyComposition;
            set
            {
                if (this._isReadOnlyComposition == value) return;
                this._isReadOnlyComposition = value;
                this.NotifyOfPropertyChange("IsReadOnlyQuantity");
                this.NotifyOfPropertyChange("IsReadOnlyComposition");
            }
        }

        /// <summary>
        /// Either condition locks the quantity. Composition not read-only and quantity checked
        /// gives false (editable). Quantity unchecked gives true whatever the composition flag.
        /// Read-only composition gives true whatever the template flag.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnlyQuantity => IsReadOnlyComposition || !IsQuantityCheckedInTemplate;

        private bool _hasFloater;

        public bool HasFloater
        {
            get => this._hasFloater;
            set
            {
                if (this._hasFloater == value) return;
                this._hasFloater = value;
                this.NotifyOfPropertyChange("HasFloater");
            }
        }

        #region ChangeCompositionMaterialConstraint

        /// <summary>
        /// Per-material constraint payload stored in the row's "Values" JSON. It holds
        /// minimum/maximum, lower/upper limits and root minimum/maximum, each with a Visual
        /// counterpart, plus production-parameter values with source flags, the constraint type
        /// name, command ids and overwrite flags. It is identified by Id together with
        /// MaterialTypeName.
        /// </summary>
        public class ChangeCompositionMaterialConstraint : BlobValue,
            IHasMaterialConstraintsDecoration,
            IHasMaterialConstraint,
            IHasUseMinMaxLowerUpperLimit,
            IHasMinMaxLowerUpperLimit,
            IHasMinMax,
            IHasMaterialTypeName,
            IHasId,
            IHasMaterialTypedId,
            IHasIsRecipeBase,
            IHasSetMaterial,
            IHasPushPullFrameworkMaterialConstraintValue,
            IHasPushPullFrameworkValue,
            IHasPushPullFrameworkConstraint,
            IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
        {
            private int _id;
            private string _materialTypeName;
            private bool _isActiveProduct;
            private bool _use;
            private string enzymeTypeName;
            private double? _minimum;
            private double? _visualMinimum;
            private double? _maximum;
            private double? _visualMaximum;
            private double? _lowerLimit;
            private double? _visualLowerLimit;
            private double? _upperLimit;
            private double? _visualUpperLimit;
            private double? _rootMinimum;
            private double? _visualRootMinimum;
            private double? _rootMaximum;
            private double? _visualRootMaximum;
            private double? _visualProductionParametersProductionMinimum;
            private double? _visualProductionMinimum;
            private double? _visualParametersCapacity;
            private double? _visualCapacity;
            private bool _productionMinimumFromProductionParameters;
            private bool _capacityFromMaterialInfo;
            private bool _capacityFromProductionParameters;
            private double? _visualProductionParametersStepValue;
            private double? _visualStepValue;
            private bool _stepValueFromProductionParameters;
            private string _constraintTypeName;
            private int? _minMaxCommandId;
            private int? _limitsCommandId;
            private bool _isMinMaxFrameworkValueOverwritten;
            private bool _isLimitsFrameworkValueOverwritten;
            private bool _isConcentrate;

            /// <summary>
            /// Built from Id and MaterialTypeName only. Unlike ChangeCompositionValue, the
            /// concentrate flag is not part of this key.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey => OverwritableObject.CreateDomainKey(Id, MaterialTypeName);

            /// <summary>
            /// Leaves Id at 0 and MaterialTypeName null until SetMaterial or the setters run.
            /// </summary>
            public ChangeCompositionMaterialConstraint()
            {
            }

            /// <summary>
            /// Takes the type name first and the id second, the reverse of SetMaterial's parameter
            /// order.
            /// </summary>
            public ChangeCompositionMaterialConstraint(string materialTypeName, int id)
            {
                SetMaterial(id, materialTypeName);
            }

            #region IHasSetMaterial implementation

            /// <summary>
            /// Sets Id, then the name. Each setter raises its own notifications, so DomainKey can
            /// be raised twice by one call.
            /// </summary>
            public void SetMaterial(int id, string materialTypeName)
            {
                Id = id;
                MaterialTypeName = materialTypeName;
            }

            #endregion

            /// <summary>
            /// Alias for MaterialType, raised by the MaterialTypeName setter.
            /// </summary>
            [JsonIgnore]
            public NorrorelDomainType DomainType => MaterialType;

            /// <summary>
            /// Raises Code as well, because Code reads through Material, which depends on this id.
            /// </summary>
            [DomainKeyField(1)]
            public int Id
            {
                get => this._id;
                set
                {
                    if (this._id == value) return;
                    this._id = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("Material");
                    this.NotifyOfPropertyChange("Code");
                    this.NotifyOfPropertyChange("Id");
                }
            }

            /// <summary>
            /// Besides the shared type flags, this setter also raises IsProductMaster, a flag the
            /// row class does not have.
            /// </summary>
            public string MaterialTypeName
            {
                get => this._materialTypeName;
                set
                {
                    if (string.Equals(this._materialTypeName, value, StringComparison.Ordinal)) return;
                    this._materialTypeName = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialType");
                    this.NotifyOfPropertyChange("DomainType");
                    this.NotifyOfPropertyChange("Material");
                    this.NotifyOfPropertyChange("Code");
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("IsIngredient");
                    this.NotifyOfPropertyChange("IsRecipeBase");
                    this.NotifyOfPropertyChange("IsRecipe");
                    this.NotifyOfPropertyChange("IsProduct");
                    this.NotifyOfPropertyChange("IsProductMaster");
                    this.NotifyOfPropertyChange("MaterialTypeName");
                }
            }

            [JsonIgnore]
            public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

            #region IHasMaterialTypedId implementation

            [JsonIgnore]
            public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

            #endregion

            #region IHasMaterialTypeName implementation

            [JsonIgnore]
            public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

            #endregion

            #region IHasIsRecipeBase implementation

            [JsonIgnore]
            public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

            #endregion

            #region IHasMaterialTypeName implementation

            [JsonIgnore]
            public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

            #endregion

            #region IHasMaterialTypeName implementation

            [JsonIgnore]
            public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

            [JsonIgnore]
            public bool IsProductMaster => DomainTypeHelper.IsProductMaster(MaterialTypeName);

            /// <summary>
            /// A stored flag, independent of MaterialTypeName. IsProduct, by contrast, is derived
            /// from the type name.
            /// </summary>
            public bool IsActiveProduct
            {
                get => _isActiveProduct;
                set
                {
                    if (_isActiveProduct == value) return;
                    this._isActiveProduct = value;
                    this.NotifyOfPropertyChange("IsActiveProduct");
                }
            }

            #endregion

            /// <summary>
            /// Cast with as, so a list object that is not IMaterial gives null. Code then also
            /// returns null.
            /// </summary>
            [JsonIgnore]
            public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

            [JsonIgnore]
            public string Code => Material?.Code;

            public bool Use
            {
                get => _use;
                set
                {
                    if (_use == value) return;
                    _use = value;
                    this.NotifyOfPropertyChange("Use");
                }
            }

            /// <summary>
            /// The getter substitutes "Unknown" for a null field, so EnzymeType always receives a
            /// non-null name. The setter compares against the raw field: assigning "Unknown" while
            /// the field is null stores it and raises notifications, although the getter's result
            /// stays the same.
            /// </summary>
            public string EnzymeTypeName
            {
                get => enzymeTypeName ?? "Unknown";
                set
                {
                    if (string.Equals(this.enzymeTypeName, value, StringComparison.Ordinal)) return;
                    this.enzymeTypeName = value;
                    this.NotifyOfPropertyChange("EnzymeType");
                    this.NotifyOfPropertyChange("EnzymeTypeName");
                }
            }

            /// <summary>
            /// Resolved from EnzymeTypeName on every read.
            /// </summary>
            [JsonIgnore]
            public EnzymeType EnzymeType => Domain.NorrorelEnums.EnzymeType.GetByName(EnzymeTypeName);

            /// <summary>
            /// Minimum, Maximum, LowerLimit and UpperLimit are stored separately from their Visual
            /// counterparts. No setter here copies one into the other or orders minimum against
            /// maximum.
            /// </summary>
            public double? Minimum
            {
                get => this._minimum;
                set
                {
                    if (Nullable.Equals(this._minimum, value)) return;
                    this._minimum = value;
                    this.NotifyOfPropertyChange("Minimum");
                }
            }

            public double? VisualMinimum
            {
                get => _visualMinimum;
                set
                {
                    if (Nullable.Equals(this._visualMinimum, value)) return;
                    this._visualMinimum = value;
                    this.NotifyOfPropertyChange("VisualMinimum");
                }
            }

            public double? Maximum
            {
                get => this._maximum;
                set
                {
                    if (Nullable.Equals(this._maximum, value)) return;
                    this._maximum = value;
                    this.NotifyOfPropertyChange("Maximum");
                }
            }

            public double? VisualMaximum
            {
                get => _visualMaximum;
                set
                {
                    if (Nullable.Equals(this._visualMaximum, value)) return;
                    this._visualMaximum = value;
                    this.NotifyOfPropertyChange("VisualMaximum");
                }
            }

            public double? LowerLimit
            {
                get => this._lowerLimit;
                set
                {
                    if (Nullable.Equals(this._lowerLimit, value)) return;
                    this._lowerLimit = value;
                    this.NotifyOfPropertyChange("LowerLimit");
                }
            }

            public double? VisualLowerLimit
            {
                get => _visualLowerLimit;
                set
                {
                    if (Nullable.Equals(this._visualLowerLimit, value)) return;
                    this._visualLowerLimit = value;
                    this.NotifyOfPropertyChange("VisualLowerLimit");
                }
            }

            public double? UpperLimit
            {
                get => this._upperLimit;
                set
                {
                    if (Nullable.Equals(this._upperLimit, value)) return;
                    this._upperLimit = value;
                    this.NotifyOfPropertyChange("UpperLimit");
                }
            }

            public double? VisualUpperLimit
            {
                get => _visualUpperLimit;
                set
                {
                    if (Nullable.Equals(this._visualUpperLimit, value)) return;
                    this._visualUpperLimit = value;
                    this.NotifyOfPropertyChange("VisualUpperLimit");
                }
            }

            /// <summary>
            /// Always null and left out of the JSON; it exists only to satisfy the interfaces.
            /// </summary>
            [JsonIgnore]
            public int? LimitTypeId => null;

            public double? RootMinimum
            {
                get => this._rootMinimum;
                set
                {
                    if (Nullable.Equals(this._rootMinimum, value)) return;
                    this._rootMinimum = value;
                    this.NotifyOfPropertyChange("RootMinimum");
                }
            }

            public double? VisualRootMinimum
            {
                get => _visualRootMinimum;
                set
                {
                    if (Nullable.Equals(this._visualRootMinimum, value)) return;
                    this._visualRootMinimum = value;
                    this.NotifyOfPropertyChange("VisualRootMinimum");
                }
            }

            public double? RootMaximum
            {
                get => this._rootMaximum;
                set
                {
                    if (Nullable.Equals(this._rootMaximum, value)) return;
                    this._rootMaximum = value;
                    this.NotifyOfPropertyChange("RootMaximum");
                }
            }

            public double? VisualRootMaximum
            {
                get => _visualRootMaximum;
                set
                {
                    if (Nullable.Equals(this._visualRootMaximum, value)) return;
                    this._visualRootMaximum = value;
                    this.NotifyOfPropertyChange("VisualRootMaximum");
                }
            }

            /// <summary>
            /// Each production value comes as a pair, the ProductionParameters variant and the
            /// plain Visual variant, with a boolean naming the source. The flags are plain storage;
            /// nothing here switches between the values when they change.
            /// </summary>
            public double? VisualProductionParametersProductionMinimum
            {
                get => _visualProductionParametersProductionMinimum;
                set
                {
                    if (Nullable.Equals(this._visualProductionParametersProductionMinimum, value)) return;
                    this._visualProductionParametersProductionMinimum = value;
                    this.NotifyOfPropertyChange("VisualProductionParametersProductionMinimum");
                }
            }

            public double? VisualProductionMinimum
            {
                get => _visualProductionMinimum;
                set
                {
                    if (Nullable.Equals(this._visualProductionMinimum, value)) return;
                    this._visualProductionMinimum = value;
                    this.NotifyOfPropertyChange("VisualProductionMinimum");
                }
            }

            public double? VisualParametersCapacity
            {
                get => _visualParametersCapacity;
                set
                {
                    if (Nullable.Equals(this._visualParametersCapacity, value)) return;
                    this._visualParametersCapacity = value;
                    this.NotifyOfPropertyChange("VisualParametersCapacity");
                }
            }

            public double? VisualCapacity
            {
                get => _visualCapacity;
                set
                {
                    if (Nullable.Equals(this._visualCapacity, value)) return;
                    this._visualCapacity = value;
                    this.NotifyOfPropertyChange("VisualCapacity");
                }
            }

            public bool ProductionMinimumFromProductionParameters
            {
                get => _productionMinimumFromProductionParameters;
                set
                {
                    if (_productionMinimumFromProductionParameters == value) return;
                    this._productionMinimumFromProductionParameters = value;
                    this.NotifyOfPropertyChange("ProductionMinimumFromProductionParameters");
                }
            }

            public bool CapacityFromMaterialInfo
            {
                get => _capacityFromMaterialInfo;
                set
                {
                    if (_capacityFromMaterialInfo == value) return;
                    this._capacityFromMaterialInfo = value;
                    this.NotifyOfPropertyChange("CapacityFromMaterialInfo");
                }
            }

            public bool CapacityFromProductionParameters
            {
                get => _capacityFromProductionParameters;
                set
                {
                    if (_capacityFromProductionParameters == value) return;
                    this._capacityFromProductionParameters = value;
                    this.NotifyOfPropertyChange("CapacityFromProductionParameters");
                }
            }

            public double? VisualProductionParametersStepValue
            {
                get => _visualProductionParametersStepValue;
                set
                {
                    if (Nullable.Equals(this._visualProductionParametersStepValue, value)) return;
                    this._visualProductionParametersStepValue = value;
                    this.NotifyOfPropertyChange("VisualProductionParametersStepValue");
                }
            }

            public double? VisualStepValue
            {
                get => this._visualStepValue;
                set
                {
                    if (Nullable.Equals(this._visualStepValue, value)) return;
                    this._visualStepValue = value;
                    this.NotifyOfPropertyChange("VisualStepValue");
                }
            }

            public bool StepValueFromProductionParameters
            {
                get => _stepValueFromProductionParameters;
                set
                {
                    if (_stepValueFromProductionParameters == value) return;
                    this._stepValueFromProductionParameters = value;
                    this.NotifyOfPropertyChange("StepValueFromProductionParameters");
                }
            }

            /// <summary>
            /// All three production-parameter values must be present. Example: minimum 1, capacity
            /// 10 and a null step value gives false. VisualProductionMinimum, VisualCapacity and
            /// VisualStepValue are not checked.
            /// </summary>
            public bool HasProductionParameterValues() =>
                VisualProductionParametersProductionMinimum.HasValue
                && VisualParametersCapacity.HasValue
                && VisualProductionParametersStepValue.HasValue;

            /// <summary>
            /// The stored form of the constraint type; ConstraintType is derived from it, so both
            /// are raised.
            /// </summary>
            public string ConstraintTypeName
            {
                get => this._constraintTypeName;
                set
                {
                    if (string.Equals(this._constraintTypeName, value, StringComparison.Ordinal)) return;
                    this._constraintTypeName = value;
                    this.NotifyOfPropertyChange("ConstraintType");
                    this.NotifyOfPropertyChange("ConstraintTypeName");
                }
            }

            /// <summary>
            /// A null name reads as AmountRecipe. Assigning null stores a null name, so reading
            /// afterwards returns AmountRecipe. Assigning AmountRecipe while the name is null
            /// passes the equality check, so the name stays null.
            /// </summary>
            [JsonIgnore]
            public BestmixFormulaMaterialConstraintType ConstraintType
            {
                get
                {
                    return ConstraintTypeName != null
                        ? BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName)
                        : BestmixFormulaMaterialConstraintType.AmountRecipe;
                }
                set
                {
                    if (Equals(ConstraintType, value)) return;
                    ConstraintTypeName = value?.Name;
                    this.NotifyOfPropertyChange("ConstraintType");
                }
            }

            /// <summary>
            /// Plain nullable id, serialized with the constraint; no property here derives from it.
            /// </summary>
            public int? MinMaxCommandId
            {
                get => this._minMaxCommandId;
                set
                {
                    if (Nullable.Equals(this._minMaxCommandId, value)) return;
                    this._minMaxCommandId = value;
                    this.NotifyOfPropertyChange("MinMaxCommandId");
                }
            }

            public int? LimitsCommandId
            {
                get => this._limitsCommandId;
                set
                {
                    if (Nullable.Equals(this._limitsCommandId, value)) return;
                    this._limitsCommandId = value;
                    this.NotifyOfPropertyChange("LimitsCommandId");
                }
            }

            /// <summary>
            /// Plain flag, serialized with the constraint and never set by other members here.
            /// </summary>
            public bool IsMinMaxFrameworkValueOverwritten
            {
                get => _isMinMaxFrameworkValueOverwritten;
                set
                {
                    if (_isMinMaxFrameworkValueOverwritten == value) return;
                    this._isMinMaxFrameworkValueOverwritten = value;
                    this.NotifyOfPropertyChange("IsMinMaxFrameworkValueOverwritten");
                }
            }

            public bool IsLimitsFrameworkValueOverwritten
            {
                get => _isLimitsFrameworkValueOverwritten;
                set
                {
                    if (_isLimitsFrameworkValueOverwritten == value) return;
                    this._isLimitsFrameworkValueOverwritten = value;
                    this.NotifyOfPropertyChange("IsLimitsFrameworkValueOverwritten");
                }
            }

            public bool IsConcentrate
            {
                get => _isConcentrate;
                set
                {
                    if (_isConcentrate == value) return;
                    this._isConcentrate = value;
                    this.NotifyOfPropertyChange("IsConcentrate");
                }
            }
        }

        #endregion

        #region ChangeCompositionValue

        /// <summary>
        /// Composition entry serialized under the row's "CompValues". It holds material identity, a
        /// concentrate flag, an amount base name, percentage and absolute amounts, and a quantity
        /// with its unit id.
        /// </summary>
        public class ChangeCompositionValue : BlobValue
        {
            private int _id;
            private string _materialTypeName;
            private bool _isConcentrate;
            private string _amountBaseName;
            private double? _visualAmountPercentage;
            private double? _visualAmountAbsolute;
            private int? _quantityUnitId;
            private double? _visualQuantity;

            /// <summary>
            /// Includes IsConcentrate. The same id and type with the flag true and false produce
            /// two different keys, which is why the IsConcentrate setter raises DomainKey.
            /// </summary>
            [JsonIgnore]
            public override string DomainKey => CreateDomainKey(Id, MaterialTypeName, IsConcentrate);

            /// <summary>
            /// Static, so a key can be computed for lookup without building an instance.
            /// </summary>
            public static string CreateDomainKey(int id, string materialTypeName, bool isConcentrate)
                => OverwritableObject.CreateDomainKey(id, materialTypeName, isConcentrate);

            /// <summary>
            /// Leaves AmountBaseName null. Only the other constructors default it to Percentage.
            /// </summary>
            public ChangeCompositionValue()
            {
            }

            /// <summary>
            /// Sets identity first, then defaults the amount base to Percentage.
            /// </summary>
            public ChangeCompositionValue(string materialTypeName, int id, bool isConcentrate)
            {
                Id = id;
                MaterialTypeName = materialTypeName;
                IsConcentrate = isConcentrate;
                AmountBaseName = BestmixAmountBase.Percentage.Name;
            }

            /// <summary>
            /// Splits the typed id into type name and id and delegates, so the Percentage default
            /// applies here too.
            /// </summary>
            public ChangeCompositionValue(NorrorelTypedId materialTypedId, bool isConcentrate) : this(
                materialTypedId.DomainTypeName,
                materialTypedId.Id, isConcentrate)
            {
            }

            [DomainKeyField(1)]
            public int Id
            {
                get => this._id;
                set
                {
                    if (this._id == value) return;
                    this._id = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("Material");
                    this.NotifyOfPropertyChange("Id");
                }
            }

            [EnumNameField("MaterialType")]
            public string MaterialTypeName
            {
                get => this._materialTypeName;
                set
                {
                    if (string.Equals(this._materialTypeName, value, StringComparison.Ordinal)) return;
                    this._materialTypeName = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("MaterialType");
                    this.NotifyOfPropertyChange("Material");
                    this.NotifyOfPropertyChange("MaterialTypedId");
                    this.NotifyOfPropertyChange("MaterialTypeName");
                }
            }

            [JsonIgnore]
            public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

            [JsonIgnore]
            public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

            /// <summary>
            /// Cast with as, so a list object that is not IMaterial gives null.
            /// </summary>
            [JsonIgnore]
            public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

            public bool IsConcentrate
            {
                get => _isConcentrate;
                set
                {
                    if (_isConcentrate == value) return;
                    this._isConcentrate = value;
                    this.NotifyOfPropertyChange("DomainKey");
                    this.NotifyOfPropertyChange("IsConcentrate");
                }
            }

            /// <summary>
            /// Plain name string; nothing here parses it or checks it against the amount values.
            /// </summary>
            public string AmountBaseName
            {
                get => this._amountBaseName;
                set
                {
                    if (string.Equals(this._amountBaseName, value, StringComparison.Ordinal)) return;
                    this._amountBaseName = value;
                    this.NotifyOfPropertyChange("AmountBaseName");
                }
            }

            /// <summary>
            /// Percentage and absolute amounts are stored independently; neither setter recomputes
            /// the other.
            /// </summary>
            public double? VisualAmountPercentage
            {
                get => _visualAmountPercentage;
                set
                {
                    if (Nullable.Equals(this._visualAmountPercentage, value)) return;
                    this._visualAmountPercentage = value;
                    this.NotifyOfPropertyChange("VisualAmountPercentage");
                }
            }

            public double? VisualAmountAbsolute
            {
                get => _visualAmountAbsolute;
                set
                {
                    if (Nullable.Equals(this._visualAmountAbsolute, value)) return;
                    this._visualAmountAbsolute = value;
                    this.NotifyOfPropertyChange("VisualAmountAbsolute");
                }
            }

            /// <summary>
            /// The resolved QuantityUnit depends on this id, so both are raised.
            /// </summary>
            public int? QuantityUnitId
            {
                get => this._quantityUnitId;
                set
                {
                    if (Nullable.Equals(this._quantityUnitId, value)) return;
                    this._quantityUnitId = value;
                    this.NotifyOfPropertyChange("QuantityUnit");
                    this.NotifyOfPropertyChange("QuantityUnitId");
                }
            }

            public double? VisualQuantity
            {
                get => _visualQuantity;
                set
                {
                    if (Nullable.Equals(this._visualQuantity, value)) return;
                    this._visualQuantity = value;
                    this.NotifyOfPropertyChange("VisualQuantity");
                }
            }

            /// <summary>
            /// The getter resolves the unit by id on every read. The setter compares against the
            /// resolved unit and stores only its id; assigning null clears QuantityUnitId.
            /// </summary>
            [JsonIgnore]
            public ListUnit QuantityUnit
            {
                get => GetListObject<ListUnit>(QuantityUnitId, true);
                set
                {
                    if (Equals(QuantityUnit, value)) return;
                    this.QuantityUnitId = value?.Id;
                    this.NotifyOfPropertyChange("QuantityUnit");
                }
            }
        }

        #endregion
    }
}
