/*
 * Represents one material row in the composition grid of a parametric optimization: it identifies
 * a material by id and domain type name and holds the per-step CompositionValues. Most display
 * properties are computed on read by looking the material up with GetListObject and casting it to
 * optional capability interfaces, so each is null when the material lacks that interface. Because
 * these values are computed, the setters of MaterialId, MaterialTypeName, IsEnzyme,
 * IsActiveProduct, IsTopRow and IngredientOverlayDescription raise notifications for every
 * dependent property; a new computed property must be added to those lists. Computed members are
 * JsonIgnore, so only the stored fields serialize.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics.Formulas;

public class FormulaParametricsOptimizationCompositionRow : OverwritableObjectWithListObjects
{
    private int _materialId;

    private string? _materialTypeName;

    private bool _isEnzyme;

    private bool _isActiveProduct;

    private bool _isConcentrate;

    private int? _nrOfDecimals;

    private bool _toggleDecoration;

    private bool _isTopRow;

    private List<FormulaParametricsOptimizationCompositionValue>? _compositionValues;

    private string? _ingredientOverlayDescription;

    [JsonConstructor]
    public FormulaParametricsOptimizationCompositionRow()
    {
        // Starts with an empty list so callers can add step values without a null check; the typed
        // constructor chains here to get it too.
        CompositionValues = new List<FormulaParametricsOptimizationCompositionValue>();
    }

    public FormulaParametricsOptimizationCompositionRow(NorrorelTypedId materialTypedId, bool isConcentrate, bool isEnzyme, bool isActiveProduct)
        : this()
    {
        // Splits the typed id into the two stored key parts, id and domain type name.
        MaterialId = materialTypedId.Id;
        MaterialTypeName = materialTypedId.DomainTypeName;
        IsConcentrate = isConcentrate;
        IsEnzyme = isEnzyme;
        IsActiveProduct = isActiveProduct;
    }

    /// <summary>
    /// First domain key field; MaterialTypeName is the second, and both feed the material lookup.
    /// </summary>
    [DomainKeyField(1)]
    [ProtectedField]
    public int MaterialId
    {
        get
        {
            return _materialId;
        }

        set
        {
            if (_materialId == value)
            {
                return;
            }

            // Raises every property derived from the material lookup; IsRecipe and MaterialType
            // are absent because they depend on the type name alone.
            _materialId = value;
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(StatusDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    [DomainKeyField(2)]
    [EnumNameField(nameof(MaterialType))]
    public string? MaterialTypeName
    {
        get
        {
            return _materialTypeName;
        }

        set
        {
            // Case-insensitive comparison: renaming only the letter case of the type does not
            // trigger the notifications below.
            if (string.Equals(_materialTypeName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _materialTypeName = value;
            // Unlike the MaterialId setter, this also notifies MaterialType and IsRecipe, which
            // are derived from the name.
            NotifyOfPropertyChange(nameof(MaterialType));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(CustomerDescription));
            NotifyOfPropertyChange(nameof(StatusDescription));
            NotifyOfPropertyChange(nameof(SiteDescription));
            NotifyOfPropertyChange(nameof(Version));
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsRecipe));
            NotifyOfPropertyChange(nameof(IsFixed));
            NotifyOfPropertyChange(nameof(IsManual));
            NotifyOfPropertyChange(nameof(MaterialTypeName));
        }
    }

    [JsonIgnore]
    public NorrorelDomainType? MaterialType
    {
        get
        {
            // Resolved from the name on every read; nothing is cached.
            return NorrorelDomainType.GetByName(MaterialTypeName);
        }
    }

    public bool IsEnzyme
    {
        get
        {
            return _isEnzyme;
        }

        set
        {
            if (_isEnzyme == value)
            {
                return;
            }

            _isEnzyme = value;
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsEnzyme));
        }
    }

    public bool IsActiveProduct
    {
        get
        {
            return _isActiveProduct;
        }

        set
        {
            if (_isActiveProduct == value)
            {
                return;
            }

            _isActiveProduct = value;
            NotifyOfPropertyChange(nameof(Image));
            NotifyOfPropertyChange(nameof(IsActiveProduct));
        }
    }

    public bool IsConcentrate
    {
        get
        {
            return _isConcentrate;
        }

        set
        {
            if (_isConcentrate == value)
            {
                return;
            }

            _isConcentrate = value;
            NotifyOfPropertyChange(nameof(IsConcentrate));
        }
    }

    [JsonIgnore]
    public bool IsRecipe
    {
        get
        {
            // Decided by the type name only, with no material lookup.
            return DomainTypeHelper.IsRecipe(MaterialTypeName);
        }
    }

    [JsonIgnore]
    public IMaterial? Material
    {
        get
        {
            // Without a type name no lookup is attempted and the result is null.
            if (MaterialTypeName != null)
            {
                return GetListObject(MaterialType, MaterialId) as IMaterial;
            }

            return default;
        }
    }

    [JsonIgnore]
    public NorrorelImage? Image
    {
        get
        {
            // Image precedence is enzyme, active product, fixed recipe, manual recipe, then the
            // material's own image; a row that is both enzyme and fixed recipe shows the enzyme
            // image.
            if (IsEnzyme)
            {
                return BestmixImage.Enzyme;
            }
            else if (IsActiveProduct)
            {
                return BestmixImage.ActiveProduct;
            }
            else if (IsFixed)
            {
                return BestmixImage.FixedRecipe;
            }
            else if (IsManual)
            {
                return BestmixImage.RecipeManual;
            }

            return (Material as IHasImage)?.Image;
        }
    }

    [JsonIgnore]
    private bool IsFixed
    {
        get
        {
            // The && short-circuits, so the recipe lookup happens only for recipe rows; fixed is
            // recognised by comparing the recipe's composition state name.
            return IsRecipe && GetListObject<ListRecipe>(MaterialId, true).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
        }
    }

    [JsonIgnore]
    private bool IsManual
    {
        get
        {
            // Same lookup as IsFixed but matched against the manual state, so at most one of the
            // two is true for a row.
            return IsRecipe && GetListObject<ListRecipe>(MaterialId, true).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
        }
    }

    [JsonIgnore]
    public string? Code
    {
        get
        {
            return (Material as IHasCode)?.Code;
        }
    }

    [JsonIgnore]
    public string? Description
    {
        get
        {
            // The top row shows the translated price token instead of a material description.
            return IsTopRow ? BestmixToken.Field_Price.TokenTranslatedValue : MaterialDescription;
        }
    }

    [JsonIgnore]
    public string? ExtendedDescription
    {
        get
        {
            return (Material as IHasExtendedDescription)?.ExtendedDescriptionText;
        }
    }

    [JsonIgnore]
    public string? CustomerDescription
    {
        get
        {
            // Each null-conditional step yields null when the material has no customer interface
            // or no customer.
            return (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
        }
    }

    [JsonIgnore]

    public string? StatusDescription
    {
        get
        {
            return (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;
        }
    }

    [JsonIgnore]
    public string? SiteDescription
    {
        get
        {
            return (Material as IHasSite)?.Site?.DescriptionOrNoDescription;
        }
    }

    [JsonIgnore]
    public int? Version
    {
        get
        {
            return (Material as IHasVersion)?.DisplayVersion;
        }
    }

    public int? NrOfDecimals
    {
        get
        {
            return _nrOfDecimals;
        }

        set
        {
            if (Nullable.Equals(_nrOfDecimals, value))
            {
                return;
            }

            _nrOfDecimals = value;
            NotifyOfPropertyChange(nameof(NrOfDecimals));
        }
    }

    public bool ToggleDecoration
    {
        get
        {
            return _toggleDecoration;
        }

        set
        {
            if (_toggleDecoration == value)
            {
                return;
            }

            _toggleDecoration = value;
            NotifyOfPropertyChange(nameof(ToggleDecoration));
        }
    }

    public bool IsTopRow
    {
        get
        {
            return _isTopRow;
        }

        set
        {
            if (_isTopRow == value)
            {
                return;
            }

            _isTopRow = value;
            // Description depends on IsTopRow, so it is notified along with it.
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IsTopRow));
        }
    }

    public List<FormulaParametricsOptimizationCompositionValue>? CompositionValues
    {
        get
        {
            return _compositionValues;
        }

        set
        {
            // List equality is by reference, so assigning a new list with the same items still
            // notifies, while changing the current list in place raises nothing.
            if (Equals(_compositionValues, value))
            {
                return;
            }

            _compositionValues = value;
            NotifyOfPropertyChange(nameof(CompositionValues));
        }
    }

    public string? IngredientOverlayDescription
    {
        get
        {
            return _ingredientOverlayDescription;
        }

        set
        {
            // Case-insensitive, so an overlay differing only in case is ignored.
            if (string.Equals(_ingredientOverlayDescription, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _ingredientOverlayDescription = value;
            NotifyOfPropertyChange(nameof(MaterialDescription));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
        }
    }

    [JsonIgnore]
    public string? MaterialDescription
    {
        get
        {
            // A non-blank overlay overrides the material's own description; an overlay of only
            // spaces falls through to the material's text.
            if (!string.IsNullOrWhiteSpace(IngredientOverlayDescription))
            {
                return IngredientOverlayDescription;
            }

            return (Material as IHasDescription)?.DescriptionText;
        }
    }
}
