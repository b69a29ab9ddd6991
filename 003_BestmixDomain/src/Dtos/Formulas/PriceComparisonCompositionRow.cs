/*
 * Holds one row of a price comparison over a formula composition: a material given by id and type
 * name, its amounts, its per-price-list values, and flags that mark total rows. Display values
 * such as Image, Code and the descriptions are not stored. Each read derives them from the
 * material list object fetched through GetListObject, which is why each setter raises change
 * notifications for every derived property that depends on it. Derived members carry JsonIgnore,
 * so only the plain stored values take part in Newtonsoft serialization.
 * PriceComparisonCompositionRowCollection holds these rows in an observable collection.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// GetListObject and NotifyOfPropertyChange come from the base class. This class keeps no cache
    /// of looked-up objects, so every derived getter does a fresh lookup each time it is read.
    /// </summary>
    public class PriceComparisonCompositionRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
    {
        /// <summary>
        /// Leaves every field at its default. MaterialTypeName stays null, so Material returns null
        /// and the material-derived texts such as Code and ExtendedDescription read as null.
        /// </summary>
        public PriceComparisonCompositionRow()
        { }
        /// <summary>
        /// Splits the typed id into its id and type name. Assignment goes through the setters, so
        /// the full set of notifications fires even during construction.
        /// </summary>
        public PriceComparisonCompositionRow(NorrorelTypedId materialTypedId, bool isEnzyme, bool isActiveProduct)
        {
            MaterialId = materialTypedId.Id;
            MaterialTypeName = materialTypedId.DomainTypeName;
            IsEnzyme = isEnzyme;
            IsActiveProduct = isActiveProduct;
        }

        private string hierarchicalKey;
        public string HierarchicalKey
        {
            get { return hierarchicalKey; }
            set
            {
                // The comparison ignores case, so a value that differs only in letter case is
                // neither stored nor notified. For example, assigning "ABC" over "abc" keeps
                // "abc".
                if (String.Equals(hierarchicalKey, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                hierarchicalKey = value;
                NotifyOfPropertyChange(() => HierarchicalKey);
            }
        }


        /// <summary>
        /// Stored and compared the same way as HierarchicalKey: a case-only change is dropped.
        /// </summary>
        private string parentHierarchicalKey;
        public string ParentHierarchicalKey
        {
            get { return parentHierarchicalKey; }
            set
            {
                if (String.Equals(parentHierarchicalKey, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                parentHierarchicalKey = value;
                NotifyOfPropertyChange(() => ParentHierarchicalKey);
            }
        }

        private int materialId;
        public int MaterialId
        {
            get { return materialId; }
            set
            {
                // Ints are compared exactly, so reassigning the same id raises nothing.
                if (materialId == value)
                    return;
                materialId = value;
                // Raises every property that is read through Material or MaterialId, then
                // MaterialId itself last. A new property derived from the material must be added
                // here, in MaterialTypeName and in RecipeBaseCloneMaterialTypedId, or bound views
                // will not refresh.
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => StatusDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => MaterialId);
            }
        }

        private bool isEnzyme;
        public bool IsEnzyme
        {
            get { return isEnzyme; }
            set
            {
                if (isEnzyme == value)
                    return;
                isEnzyme = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsEnzyme);
            }
        }

        private bool isActiveProduct;
        public bool IsActiveProduct
        {
            get { return isActiveProduct; }
            set
            {
                if (isActiveProduct == value)
                    return;
                isActiveProduct = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsActiveProduct);
            }
        }

        private string materialTypeName;
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // The type name drives MaterialType, IsRecipe and IsProduct, so this list is
                // longer than the one for MaterialId and also covers IsBlocked and IsProduct. As
                // with the keys, a case-only change is ignored.
                if (String.Equals(materialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                materialTypeName = value;
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => StatusDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }
        /// <summary>
        /// Resolved by name on every read. Nothing is cached, so a type name change is seen at
        /// once.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDomainType MaterialType { get { return NorrorelDomainType.GetByName(MaterialTypeName); } }

        /// <summary>
        /// Rebuilds the typed id from the two stored parts. This is the inverse of the split done
        /// in the second constructor.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NorrorelTypedId MaterialTypedId { get { return NorrorelTypedId.Create(MaterialTypeName, MaterialId); } }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsRecipe { get { return DomainTypeHelper.IsRecipe(MaterialTypeName); } }

        [Newtonsoft.Json.JsonIgnore]
        public bool IsProduct { get { return DomainTypeHelper.IsProduct(MaterialTypeName); } }

        [Newtonsoft.Json.JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // With no type name there is no material. Every ?. access on Material below then
                // yields null.
                if (MaterialTypeName is null)
                    return null;
                // && binds tighter than ||, so a recipe row always resolves through
                // RecipeBaseCloneMaterialTypedId.Id, and a product row does so only when that id
                // is set. Every other row uses MaterialId. In both cases the lookup type is the
                // row's own MaterialType.
                if (IsRecipe || IsProduct && RecipeBaseCloneMaterialTypedId != null)
                    return GetListObject(MaterialType, RecipeBaseCloneMaterialTypedId.Id) as IMaterial;
                return GetListObject(MaterialType, MaterialId) as IMaterial;
            }
        }

        /// <summary>
        /// Setting this changes which object Material resolves to for recipe and product rows, so
        /// all the material-derived properties are notified, along with IsBlocked, which reads its
        /// list object by this id.
        /// </summary>
        private NorrorelTypedId recipeBaseCloneMaterialTypedId;
        public NorrorelTypedId RecipeBaseCloneMaterialTypedId
        {
            get { return recipeBaseCloneMaterialTypedId; }
            set
            {
                if (recipeBaseCloneMaterialTypedId == value)
                    return;
                recipeBaseCloneMaterialTypedId = value;
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Code);
                NotifyOfPropertyChange(() => ExtendedDescription);
                NotifyOfPropertyChange(() => CustomerDescription);
                NotifyOfPropertyChange(() => SiteDescription);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => StatusDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => RecipeBaseCloneMaterialTypedId);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // Checks run in priority order: enzyme first, then product, then the recipe
                // branch. For example, a product row with IsBlocked false and IsActiveProduct true
                // shows ActiveProduct.
                if (IsEnzyme)
                    return BestmixImage.Enzyme;
                if (IsProduct)
                    return IsBlocked ? BestmixImage.BlockedProduct : (IsActiveProduct ? BestmixImage.ActiveProduct : BestmixImage.Product);
                // Blocked beats fixed, and fixed beats manual. If none applies, the material's own
                // image is used; a null material gives a null image. Rows that are neither recipe
                // nor product always reach the material image, because all three flags are false
                // for them.
                return IsBlocked ? BestmixImage.BlockedRecipe :
                    (IsFixed ? BestmixImage.FixedRecipe : (IsManual ? BestmixImage.RecipeManual : ((IHasImage)Material)?.Image));
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        private bool IsFixed
        {
            get
            {
                // Reads the composition state of the ListRecipe by MaterialId, not by the clone id
                // that Material uses, and matches it against the state's Name.
                return IsRecipe && GetListObject<ListRecipe>(MaterialId, true).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        private bool IsManual
        {
            get
            {
                return IsRecipe && GetListObject<ListRecipe>(MaterialId, true).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        private bool IsBlocked
        {
            get
            {
                // Looks up by the clone id. The ?. together with == true means a missing list
                // object counts as not blocked.
                if (IsRecipe)
                    return GetListObject<ListRecipe>(RecipeBaseCloneMaterialTypedId.Id, true)?.BlockedRecipe == true;
                if (IsProduct)
                    return GetListObject<ListProduct>(RecipeBaseCloneMaterialTypedId.Id, true)?.BlockedRecipe == true;
                return false;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string Code => ((IHasCode)Material)?.Code;

        /// <summary>
        /// Only IsTotalRow switches to a price label; a row with just IsConcentrateTotalRow set
        /// still shows MaterialDescription. Example: IsTotalRow true, HasAbsoluteComposition false
        /// and IsConcentrateTotalRow true gives the translated Field_PriceConcentrate token.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Description => IsTotalRow ? (HasAbsoluteComposition ? (!IsConcentrateTotalRow ? BestmixToken.Field_TotalPrice.TokenTranslatedValue : BestmixToken.Field_TotalPriceConcentrate.TokenTranslatedValue) : (!IsConcentrateTotalRow ? BestmixToken.Field_Price.TokenTranslatedValue : BestmixToken.Field_PriceConcentrate.TokenTranslatedValue)) : MaterialDescription;

        [Newtonsoft.Json.JsonIgnore]
        public string ExtendedDescription => ((IHasExtendedDescription)Material)?.ExtendedDescriptionText;

        [Newtonsoft.Json.JsonIgnore]
        public string CustomerDescription => (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

        [Newtonsoft.Json.JsonIgnore]
        public string SiteDescription => (Material as IHasSite)?.Site?.DescriptionOrNoDescription;

        [Newtonsoft.Json.JsonIgnore]
        public int? Version => (Material as IHasVersion)?.DisplayVersion;

        /// <summary>
        /// Unlike the other descriptions, this one falls back to an empty string instead of null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string StatusDescription => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription ?? "";

        private double? amount;
        public double? Amount
        {
            get { return amount; }
            set
            {
                // Nullable doubles compare equal when both are null, so assigning null to a null
                // value raises nothing. Nothing else in this class derives from Amount, so only
                // Amount itself is notified.
                if (amount == value)
                    return;
                amount = value;
                NotifyOfPropertyChange(() => Amount);
            }
        }

        /// <summary>
        /// The four Visual* amounts are stored and notified independently. No other member here
        /// reads them, so setting one leaves Amount and the others unchanged.
        /// </summary>
        private double? visualAmount;
        public double? VisualAmount
        {
            get { return visualAmount; }
            set
            {
                if (visualAmount == value)
                    return;
                visualAmount = value;
                NotifyOfPropertyChange(() => VisualAmount);
            }
        }

        private double? visualAmountAbsolute;
        public double? VisualAmountAbsolute
        {
            get { return visualAmountAbsolute; }
            set
            {
                if (visualAmountAbsolute == value)
                    return;
                visualAmountAbsolute = value;
                NotifyOfPropertyChange(() => VisualAmountAbsolute);
            }
        }

        private double? visualAmountAbsoluteDM;
        public double? VisualAmountAbsoluteDM
        {
            get { return visualAmountAbsoluteDM; }
            set
            {
                if (visualAmountAbsoluteDM == value)
                    return;
                visualAmountAbsoluteDM = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteDM);
            }
        }

        private double? visualAmountPercentageConcentrate;
        public double? VisualAmountPercentageConcentrate
        {
            get { return visualAmountPercentageConcentrate; }
            set
            {
                if (visualAmountPercentageConcentrate == value)
                    return;
                visualAmountPercentageConcentrate = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageConcentrate);
            }
        }

        private bool isTotalRow;
        public bool IsTotalRow
        {
            get { return isTotalRow; }
            set
            {
                if (isTotalRow == value)
                    return;
                isTotalRow = value;
                // Description and IsFixedRow both depend on this flag, so both are raised before
                // the flag itself.
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IsFixedRow);
                NotifyOfPropertyChange(() => IsTotalRow);
            }
        }

        private bool isConcentrateTotalRow;
        public bool IsConcentrateTotalRow
        {
            get { return isConcentrateTotalRow; }
            set
            {
                if (isConcentrateTotalRow == value)
                    return;
                isConcentrateTotalRow = value;
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IsFixedRow);
                NotifyOfPropertyChange(() => IsConcentrateTotalRow);
            }
        }


        /// <summary>
        /// True for either kind of total row. A concentrate-only total row is therefore fixed even
        /// though its Description stays the material text.
        /// </summary>
        public bool IsFixedRow => IsTotalRow || IsConcentrateTotalRow;

        private bool isPriceOverlay;
        public bool IsPriceOverlay
        {
            get { return isPriceOverlay; }
            set
            {
                if (isPriceOverlay == value)
                    return;
                isPriceOverlay = value;
                NotifyOfPropertyChange(() => IsPriceOverlay);
            }
        }

        /// <summary>
        /// Starts as an empty list, so it is not null unless null is assigned. List&lt;T&gt;
        /// equality is by reference: assigning a different list notifies, but adding to or removing
        /// from the current list does not.
        /// </summary>
        private List<PriceComparisonValue> priceComparisonValues = new List<PriceComparisonValue>();
        public List<PriceComparisonValue> PriceComparisonValues
        {
            get { return priceComparisonValues; }
            set
            {
                if (Equals(priceComparisonValues, value))
                    return;
                priceComparisonValues = value;
                NotifyOfPropertyChange(() => PriceComparisonValues);
            }
        }

        private string ingredientOverlayDescription;
        public string IngredientOverlayDescription
        {
            get { return ingredientOverlayDescription; }
            set
            {
                if (String.Equals(ingredientOverlayDescription, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                ingredientOverlayDescription = value;
                // The overlay text takes precedence in MaterialDescription, which in turn feeds
                // Description, so both are raised.
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }

        /// <summary>
        /// A null, empty or whitespace-only overlay, such as "  ", falls back to the material's
        /// DescriptionText.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string MaterialDescription => !string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? IngredientOverlayDescription : ((IHasDescription)Material)?.DescriptionText;

        private bool hasAbsoluteComposition;
        public bool HasAbsoluteComposition
        {
            get { return hasAbsoluteComposition; }
            set
            {
                if (hasAbsoluteComposition == value)
                    return;
                hasAbsoluteComposition = value;
                // Affects only the label of total rows, choosing between the total-price tokens
                // and the plain price tokens.
                NotifyOfPropertyChange(() => Description);
                NotifyOfPropertyChange(() => HasAbsoluteComposition);
            }
        }

        private int? listIngredientPriceListId;
        public int? ListIngredientPriceListId
        {
            get { return listIngredientPriceListId; }
            set
            {
                // Stored and notified only; nothing in this class reads it.
                if (listIngredientPriceListId == value)
                    return;
                listIngredientPriceListId = value;
                NotifyOfPropertyChange(() => ListIngredientPriceListId);
            }
        }

        private bool currentRowAndParentsAreAvailable;
        public bool CurrentRowAndParentsAreAvailable
        {
            get { return currentRowAndParentsAreAvailable; }
            set
            {
                if (currentRowAndParentsAreAvailable == value)
                    return;
                currentRowAndParentsAreAvailable = value;
                NotifyOfPropertyChange(() => CurrentRowAndParentsAreAvailable);
            }
        }

        private CompositionValue compositionValue;
        public CompositionValue CompositionValue
        {
            get { return compositionValue; }
            set
            {
                // The static Equals treats two nulls as equal; otherwise it uses the value's own
                // Equals. The same rule applies to MaterialConstraint below.
                if (Equals(compositionValue, value))
                    return;
                compositionValue = value;
                NotifyOfPropertyChange(() => CompositionValue);
            }
        }

        private MaterialConstraint materialConstraint;
        public MaterialConstraint MaterialConstraint
        {
            get { return materialConstraint; }
            set
            {
                if (Equals(materialConstraint, value))
                    return;
                materialConstraint = value;
                NotifyOfPropertyChange(() => MaterialConstraint);
            }
        }
    }
}
