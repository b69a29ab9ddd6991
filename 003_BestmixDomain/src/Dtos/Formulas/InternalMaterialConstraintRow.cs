/*
 * Represents one row of a material-constraint grid. The row is either a material row, keyed by
 * MaterialId, MaterialTypeName and IsConcentrate, or a token row, whose MaterialId keeps the
 * int.MinValue sentinel and which is labelled by a translate token. Descriptive values such as
 * Code, Description, Image and Status are computed on every read. Material rows take them from the
 * list-object lookup or from a recipe found among the sub-formulas of TopLevelFormula, and token
 * rows take them from the token. Each setter raises change notifications for every computed
 * property that depends on it, so bound views refresh. Recipe-derived values such as IsFixed,
 * IsBlocked and the recipe branch of Material resolve only once TopLevelFormula is assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// A single grid row that carries the material key, stored amount values, display state and row
    /// error text, with most labels computed on read.
    /// </summary>
    public class InternalMaterialConstraintRow : OverwritableObjectWithListObjects, IFormulaConsolidatedCompositionRow, INorrorelErrorInfo, IDataErrorInfo, IHasDisplaySequence, IInternalMaterialConstraintRow, IHasCustomRowColor, IHasExtraConstraintTypedValueList
    {
        /// <summary>
        /// Newtonsoft uses this constructor when deserializing. Properties marked JsonIgnore are
        /// not restored from JSON and must be assigned again afterwards.
        /// </summary>
        [JsonConstructor]
        public InternalMaterialConstraintRow()
        {
            // VisualValues starts as an empty list, so a freshly built row can be enumerated
            // without a null check.
            VisualValues = new List<ExtraConstraintTypedValue>();
            // int.MinValue is the sentinel that IsMaterial tests against. Every row starts as a
            // non-material row until a real id is assigned.
            MaterialId = int.MinValue;
        }

        /// <summary>
        /// Builds a token row. Because it chains to this(), MaterialId stays at the sentinel and
        /// IsMaterial is false.
        /// </summary>
        public InternalMaterialConstraintRow(string tokenName, string fieldName, string extraConstraintTypeName) : this()
        {
            TokenName = tokenName;
            FieldName = fieldName;
            ExtraConstraintTypeName = extraConstraintTypeName;
        }

        /// <summary>
        /// Combines the three DomainKeyField properties in their declared order. Changing any one
        /// of them raises a DomainKey notification.
        /// </summary>
        public string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate);

        [ProtectedField]
        [DomainKeyField(1)]
        public int MaterialId
        {
            get => _materialId;
            set
            {
                // The equality guard stops redundant notification storms when a binding writes
                // back the same id.
                if (_materialId == value) return;
                _materialId = value;
                // Notifies every computed property that reads MaterialId, directly or through
                // IsMaterial. IsReadOnly appears here but not in the MaterialTypeName setter,
                // because it depends on IsMaterial and not on the type name.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsMaterial);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => RecipeVersion);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => IsProductionOrder);
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        [ProtectedField]
        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison ignores case. Writing "recipe" over "Recipe" keeps the stored
                // casing and raises nothing. IsMaterial is not notified, because it depends only
                // on MaterialId.
                if (string.Equals(_materialTypeName, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => RecipeVersion);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => IsProductionOrder);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        /// <summary>
        /// Returns null for token rows. For material rows it looks up the domain type by
        /// MaterialTypeName, and its ListObjectType drives the list-object fallback in Material.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => !IsMaterial ? null : NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// IsConcentrate is the third key part. It affects only DomainKey and none of the display
        /// properties.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(3)]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                if (_isConcentrate == value) return;
                _isConcentrate = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        [JsonIgnore]
        public bool IsMaterial => MaterialId != int.MinValue;

        /// <summary>
        /// Both conditions must hold. A token row never asks DomainTypeHelper about its type name,
        /// which may be unset.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => IsMaterial && DomainTypeHelper.IsIngredient(MaterialTypeName);

        /// <summary>
        /// Enzyme status is stored, not derived from the type. When true it overrides every other
        /// image rule.
        /// </summary>
        public bool IsEnzyme
        {
            get => _isEnzyme;
            set
            {
                if (_isEnzyme == value) return;
                _isEnzyme = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsEnzyme);
            }
        }

        /// <summary>
        /// These private type checks all short-circuit on IsMaterial, so token rows report false
        /// for every category.
        /// </summary>
        [JsonIgnore]
        private bool IsRecipeBase => IsMaterial && DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        [JsonIgnore]
        private bool IsRecipe => IsMaterial && DomainTypeHelper.IsRecipe(MaterialTypeName);

        [JsonIgnore]
        private bool IsProduct => IsMaterial && DomainTypeHelper.IsProduct(MaterialTypeName);

        [JsonIgnore]
        private bool IsProductionOrder => IsMaterial && DomainTypeHelper.IsProductionOrder(MaterialTypeName);

        /// <summary>
        /// Returns null unless the row is an ingredient. Otherwise it fetches the ingredient list
        /// object by MaterialId.
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient => !IsIngredient ? null : GetListObject<ListIngredient>(MaterialId);

        /// <summary>
        /// Ingredients resolve through Ingredient. Other materials first look for a recipe among
        /// TopLevelFormula's sub-formulas and, failing that, fetch the list object of
        /// MaterialType's list type. This class reads Material only after an IsMaterial or
        /// IsIngredient guard.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => !IsIngredient ? GetRecipeFromIncludedFormulas(NorrorelTypedId.Create(MaterialTypeName, MaterialId)) ?? (IMaterial)GetListObject(MaterialType.ListObjectType, MaterialId) : Ingredient;

        [JsonIgnore]
        public NorrorelImage Image
        {
            // The rules are checked in order and the first match wins. For example, a recipe that
            // is both blocked and fixed shows the blocked image, and a product shows the blocked
            // image before the active or plain product image is considered.
            get
            {
                if (IsEnzyme) return BestmixImage.Enzyme;
                // Ingredients use the image of their own list object rather than a fixed image.
                if (IsIngredient) return Ingredient.Image;
                if (IsProduct && IsBlocked) return BestmixImage.BlockedProduct;
                // The choice between active and plain product image rests on the stored
                // IsActiveProduct flag, not on anything looked up.
                if (IsProduct) return IsActiveProduct ? BestmixImage.ActiveProduct : BestmixImage.Product;
                if (IsRecipe && IsBlocked) return BestmixImage.BlockedRecipe;
                if (IsRecipe && IsFixed) return BestmixImage.FixedRecipe;
                if (IsManual && IsRecipe) return BestmixImage.RecipeManual;
                if (IsRecipe) return BestmixImage.Recipe;
                if (IsProductionOrder) return BestmixImage.ProductionOrder;
                return NorrorelImage.None;
            }
        }

        /// <summary>
        /// Compares the composition state name of the included recipe. The result is false when
        /// TopLevelFormula is null or the recipe is not among its sub-formulas.
        /// </summary>
        [JsonIgnore]
        private bool IsFixed => IsRecipe && GetRecipeFromIncludedFormulas(NorrorelTypedId.Create(MaterialTypeName, MaterialId))?.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;

        [JsonIgnore]
        private bool IsManual => IsRecipe && GetRecipeFromIncludedFormulas(NorrorelTypedId.Create(MaterialTypeName, MaterialId))?.CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;

        /// <summary>
        /// The ?? false turns a missing included recipe into not blocked. IsBlocked therefore only
        /// reads true once TopLevelFormula contains this recipe.
        /// </summary>
        [JsonIgnore]
        private bool IsBlocked => IsRecipeBase && (GetRecipeFromIncludedFormulas(NorrorelTypedId.Create(MaterialTypeName, MaterialId))?.BlockedRecipe ?? false);

        /// <summary>
        /// Holds the consolidated constraint this row stands for. Assigning it raises only its own
        /// notification.
        /// </summary>
        public ConsolidatedMaterialConstraint ConsolidatedMaterialConstraint
        {
            get => _mcr;
            set
            {
                if (Equals(_mcr, value)) return;
                _mcr = value;
                NotifyOfPropertyChange(() => ConsolidatedMaterialConstraint);
            }
        }

        /// <summary>
        /// Material rows show the material's code. Token rows show the translated token text, which
        /// may carry the weight unit parameter added in Token.
        /// </summary>
        [JsonIgnore]
        public string Code => IsMaterial ? Material.Code : Token.TokenTranslatedValue;

        [JsonIgnore]
        public string Description
        {
            get
            {
                // For ingredients, a non-blank overlay replaces the list-object description. An
                // overlay that is empty or whitespace-only falls back to the ingredient's own
                // text.
                if (IsIngredient) return string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? Ingredient.DescriptionText : IngredientOverlayDescription;
                if (!IsMaterial) return "";
                return Material.DescriptionText;
            }
        }

        [JsonIgnore]
        public string ExtendedDescription => !IsMaterial ? "" : Material.ExtendedDescriptionText;

        /// <summary>
        /// Material is cast directly to IHasCustomer. The ?. means a material without a customer
        /// yields null rather than an empty string.
        /// </summary>
        [JsonIgnore]
        public string CustomerDescription => !IsMaterial ? "" : ((IHasCustomer)Material).Customer?.DescriptionOrNoDescription;

        /// <summary>
        /// Applies only to recipe-base rows. A material that does not implement IHasSite yields
        /// null here, not an empty string.
        /// </summary>
        [JsonIgnore]
        public string SiteDescription => !IsRecipeBase ? "" : (Material as IHasSite)?.Site.DescriptionOrNoDescription;
        
        /// <summary>
        /// Null for anything that is not a recipe base, or whose material does not implement
        /// IHasVersion.
        /// </summary>
        [JsonIgnore]
        public int? RecipeVersion => !IsRecipeBase ? (int?)null : (Material as IHasVersion)?.DisplayVersion;

        /// <summary>
        /// Every missing step, whether no IHasStatus, no status or no description, collapses to an
        /// empty string.
        /// </summary>
        [JsonIgnore]
        public string Status => !IsMaterial ? "" : (Material as IHasStatus)?.Status?.DescriptionOrNoDescription ?? "";

        /// <summary>
        /// The amount properties below are plain stored values set from outside. Nullable.Equals
        /// treats two nulls as equal, so assigning null over null raises nothing.
        /// </summary>
        public double? VisualAmountAbsolute
        {
            get => _visualAmountAbsolute;
            set
            {
                if (Nullable.Equals(_visualAmountAbsolute, value)) return;
                _visualAmountAbsolute = value;
                NotifyOfPropertyChange(() => VisualAmountAbsolute);
            }
        }

        public double? VisualAmountAbsoluteDM
        {
            get => _visualAmountAbsoluteDM;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteDM, value)) return;
                _visualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDM);
            }
        }

        public double? VisualAmountAbsoluteRef
        {
            get => _visualAmountAbsoluteRef;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteRef, value)) return;
                _visualAmountAbsoluteRef = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteRef);
            }
        }

        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;
            set
            {
                if (Nullable.Equals(_visualAmountPercentage, value)) return;
                _visualAmountPercentage = value;
                NotifyOfPropertyChange(() => VisualAmountPercentage);
            }
        }

        public double? VisualAmountPercentageDM
        {
            get => _visualAmountPercentageDM;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageDM, value)) return;
                _visualAmountPercentageDM = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageDM);
            }
        }

        public double? VisualAmountPercentageRef
        {
            get => _visualAmountPercentageRef;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageRef, value)) return;
                _visualAmountPercentageRef = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageRef);
            }
        }

        public double? VisualAmountPercentageConcentrate
        {
            get => _visualAmountPercentageConcentrate;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageConcentrate, value)) return;
                _visualAmountPercentageConcentrate = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageConcentrate);
            }
        }

        public double? AllocatedQuantity
        {
            get => _allocatedQuantity;
            set
            {
                if (Nullable.Equals(_allocatedQuantity, value)) return;
                _allocatedQuantity = value;
                NotifyOfPropertyChange(() => AllocatedQuantity);
            }

        }

        /// <summary>
        /// Changing the overlay also refreshes Description, because Description prefers the overlay
        /// for ingredient rows.
        /// </summary>
        public string IngredientOverlayDescription
        {
            get => _ingredientOverlayDescription;
            set
            {
                if (string.Equals(_ingredientOverlayDescription, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _ingredientOverlayDescription = value;
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }

        /// <summary>
        /// NumberOfDecimals is not serialized, so it must be set again after deserialization.
        /// </summary>
        [JsonIgnore]
        public int? NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value) return;
                _numberOfDecimals = value;
                NotifyOfPropertyChange(() => NumberOfDecimals);
            }
        }

        [JsonIgnore]
        public double? MaterialConsumption
        {
            get => _materialConsumption;
            set
            {
                if (Nullable.Equals(_materialConsumption, value)) return;
                _materialConsumption = value;
                NotifyOfPropertyChange(() => MaterialConsumption);
            }
        }

        /// <summary>
        /// VisualValues is serialized. Its dictionary companions below are JsonIgnore and are never
        /// built by the constructor, so they stay null until assigned.
        /// </summary>
        public List<ExtraConstraintTypedValue> VisualValues
        {
            get => _visualValues;
            set
            {
                if (Equals(_visualValues, value)) return;
                _visualValues = value;
                NotifyOfPropertyChange(() => VisualValues);
            }
        }

        [JsonIgnore]
        public Dictionary<string, ExtraConstraintTypedValue> VisualValuesDic
        {
            get => _visualValuesDic;
            set
            {
                if (Equals(_visualValuesDic, value)) return;
                _visualValuesDic = value;
                NotifyOfPropertyChange(() => VisualValuesDic);
            }
        }

        /// <summary>
        /// Maps keys to internal constraints for this row. Like VisualValuesDic, it is transient
        /// and starts out null.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, InternalMaterialConstraint> InternalMaterialConstraintsDic
        {
            get => _intMaterialConstraintsDic;
            set
            {
                if (Equals(_intMaterialConstraintsDic, value)) return;
                _intMaterialConstraintsDic = value;
                NotifyOfPropertyChange(() => InternalMaterialConstraintsDic);
            }
        }

        /// <summary>
        /// The token name drives Token, Code, IsReadOnly and CanSetNull, so all four are refreshed
        /// when it changes.
        /// </summary>
        public string TokenName
        {
            get => _tokenName;
            set
            {
                if (string.Equals(_tokenName, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _tokenName = value;
                NotifyOfPropertyChange(() => Token);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => CanSetNull);
                NotifyOfPropertyChange(() => TokenName);
            }
        }

        public string FieldName
        {
            get => _fieldName;
            set
            {
                if (string.Equals(_fieldName, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _fieldName = value;
                NotifyOfPropertyChange(() => FieldName);
            }
        }

        /// <summary>
        /// A type-name change refreshes the ExtraConstraintType lookup, which resolves by name on
        /// each read.
        /// </summary>
        public string ExtraConstraintTypeName
        {
            get => _extraConstraintTypeName;
            set
            {
                if (string.Equals(_extraConstraintTypeName, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _extraConstraintTypeName = value;
                NotifyOfPropertyChange(() => ExtraConstraintType);
                NotifyOfPropertyChange(() => ExtraConstraintTypeName);
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken Token
        {
            get
            {
                // The token is resolved by name on every read, so nothing cached can go stale when
                // TokenName changes.
                NorrorelTranslateToken token = NorrorelTranslateToken.GetByName(TokenName);
                // Only the three weight-unit field tokens receive the unit description as a
                // parameter. Any other token, or a null unit description, returns the plain token.
                // These name checks use ordinal ==, unlike the case-insensitive guard in the
                // setter.
                if (CompositionWeightUnitDescription != null && (TokenName == BestmixToken.Field_Weight_Unit.Name || TokenName == BestmixToken.Field_IngoingWeight_Unit.Name || TokenName == BestmixToken.Field_UnitDM.Name))
                {
                    token= token.WithParams(CompositionWeightUnitDescription);
                }                
                return token;
            }
        }

        /// <summary>
        /// Changing the unit description refreshes Token and Code, because a token row's Code is
        /// the parameterized token text.
        /// </summary>
        [JsonIgnore]
        public string CompositionWeightUnitDescription
        {
            get => _compositionWeightUnitDescription;
            set
            {
                if (string.Equals(_compositionWeightUnitDescription, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _compositionWeightUnitDescription = value;
                NotifyOfPropertyChange(() => Token);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => CompositionWeightUnitDescription);
            }            
        }

        [JsonIgnore]
        public BestmixInternalMaterialConstraintType ExtraConstraintType => BestmixInternalMaterialConstraintType.GetByName(ExtraConstraintTypeName);

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the result is read-only when the row is a token row
        /// outside the editable set, or when permissions forbid editing. The editable set is Type,
        /// Min, Max, LowerLimit, UpperLimit, RootMin and RootMax. For example, a Field_Max row with
        /// no permission block is editable, while a Field_Weight_Unit row is read-only. Material
        /// rows are read-only only through permissions.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnly => !IsMaterial && TokenName != NorrorelTranslateToken.Field_Type.Name && TokenName != NorrorelTranslateToken.Field_Min.Name && TokenName != NorrorelTranslateToken.Field_Max.Name && TokenName != BestmixToken.Field_LowerLimit.Name && TokenName != BestmixToken.Field_UpperLimit.Name && TokenName != NorrorelTranslateToken.Field_RootMin.Name && TokenName != NorrorelTranslateToken.Field_RootMax.Name || IsReadOnlyByPermissions;

        /// <summary>
        /// The permission flag feeds the computed IsReadOnly, so a change to it refreshes
        /// IsReadOnly as well.
        /// </summary>
        [JsonIgnore]
        public bool IsReadOnlyByPermissions
        {
            get => _isReadOnlyByPermissions;
            set
            {
                if (_isReadOnlyByPermissions == value) return;
                _isReadOnlyByPermissions = value;
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsReadOnlyByPermissions);
            }
        }
        
        /// <summary>
        /// Only the Type token row refuses a null value. Every other row, including material rows,
        /// allows clearing.
        /// </summary>
        [JsonIgnore]
        public bool CanSetNull => TokenName != NorrorelTranslateToken.Field_Type.Name;

        /// <summary>
        /// DisplaySequence is a nullable double. Two nulls compare equal, so clearing an already
        /// cleared sequence raises nothing.
        /// </summary>
        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (Nullable.Equals(_displaySequence, value)) return;
                _displaySequence = value;
                NotifyOfPropertyChange(() => DisplaySequence);
            }
        }

        /// <summary>
        /// This formula is the source for every sub-formula lookup. Assigning it refreshes the
        /// recipe-derived labels and flags, though not IsMaterial or the type checks, which do not
        /// depend on it.
        /// </summary>
        public Formula TopLevelFormula
        {
            get => _topLevelFormula;
            set
            {
                if (Equals(_topLevelFormula, value)) return;
                _topLevelFormula = value;
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => RecipeVersion);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => TopLevelFormula);
            }
        }

        /// <summary>
        /// IsActiveProduct is used only by Image, and only after a product row has passed the
        /// blocked check.
        /// </summary>
        public bool IsActiveProduct
        {
            get => _isActiveProduct;
            set
            {
                if (_isActiveProduct == value) return;
                _isActiveProduct = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsActiveProduct);
            }
        }

        /// <summary>
        /// Returns null when no top-level formula is set. Otherwise it returns whatever
        /// GetSubFormula finds for the typed id built from MaterialTypeName and MaterialId.
        /// </summary>
        private RecipeBase GetRecipeFromIncludedFormulas(NorrorelTypedId formulaTypedId)
        {
            return TopLevelFormula?.GetSubFormula(formulaTypedId);
        }

        /// <summary>
        /// Row-level error text for IDataErrorInfo. A change that differs only in case is ignored.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.CurrentCultureIgnoreCase)) return;
                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        /// <summary>
        /// Column-level validation always reports no error, so any errors surface only through the
        /// row-level Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the translated text of the token, so the row shows the message as it is at the
        /// time of the call.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// RowColor and AlternateRowColor are stored colors and are not serialized. Both use
        /// Equals-based change guards.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value)) return;
                _rowColor = value;
                NotifyOfPropertyChange(() => RowColor);
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                NotifyOfPropertyChange(() => AlternateRowColor);
            }
        }

        /// <summary>
        /// Ingredients print as "code - description" using their list object. Token rows fall back
        /// to the base ToString.
        /// </summary>
        public override string ToString()
        {
            if (IsIngredient) return $"{Ingredient?.Code} - {Ingredient?.DescriptionOrNoDescription}";

            if (!IsMaterial) return base.ToString();
            // The casts use ?. after the cast, so a null Material prints " - " instead of failing.
            return $"{((IHasCode)Material)?.Code} - {((IHasDescription)Material)?.DescriptionOrNoDescription}";
        }

        /// <summary>
        /// These backing fields hold the stored state. _materialId is 0 until the constructor
        /// assigns the sentinel.
        /// </summary>
        private int _materialId;
        private string _materialTypeName;
        private bool _isConcentrate;
        private bool _isEnzyme;
        private ConsolidatedMaterialConstraint _mcr;
        private double? _visualAmountAbsolute;
        private double? _visualAmountAbsoluteDM;
        private double? _visualAmountAbsoluteRef;
        private double? _visualAmountPercentage;
        private double? _visualAmountPercentageDM;
        private double? _visualAmountPercentageRef;
        private double? _visualAmountPercentageConcentrate;
        private double? _allocatedQuantity;
        private string _ingredientOverlayDescription;
        private int? _numberOfDecimals;
        private double? _materialConsumption;
        private List<ExtraConstraintTypedValue> _visualValues;
        private Dictionary<string, ExtraConstraintTypedValue> _visualValuesDic;
        private Dictionary<string, InternalMaterialConstraint> _intMaterialConstraintsDic;
        private string _tokenName;
        private string _fieldName;
        private string _extraConstraintTypeName;
        private string _compositionWeightUnitDescription;
        private bool _isReadOnlyByPermissions;
        private double? _displaySequence;
        private Formula _topLevelFormula;
        private bool _isActiveProduct;
        private string _error;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
    }
}
