/*
 * Wraps one recipe composition entry as a row for a hierarchical tree list that raises change
 * notifications. It stores only ids, flags and texts, and resolves the material itself
 * (ingredient, recipe or product) through the inherited list-object lookups each time it is read.
 * Setting MaterialId or MaterialType raises change notifications for every property computed from
 * them, so bound views re-read them. Image is the exception: it is only set by RefreshImage, so
 * callers must call it again after changing the material or the historical-product flag.
 */
using System;
using System.Text.Json.Serialization;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class RecipeOverviewCompositionRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem
{
    private int _recipeId;
    private int _materialId;
    private string _materialType;
    private bool _isConcentrate;
    private int? _ingredientId;
    private int? _subRecipeId;
    private double? _percentage;
    private double? _ingoingWeight;
    private string _materialDescription;
    private NorrorelImage _image;
    private string _customerDescription;
    private string _siteDescription;
    private int? _version;
    private bool _isHistoricalProduct;
    private string _hierarchicalKey;
    private string _parentHierarchicalKey;

	/// <summary>
	/// Built from MaterialId, MaterialType and IsConcentrate, so each of those three setters raises
	/// a DomainKey notification.
	/// </summary>
	public string DomainKey => CreateDomainKey(MaterialId, MaterialType, IsConcentrate);

    public int RecipeId
    {
        get => _recipeId;
        set
        {
            if (_recipeId == value)
            {
                return;
            }

            _recipeId = value;
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    public int MaterialId
    {
        get => _materialId;
        set
        {
            if (_materialId == value)
            {
                return;
            }

            _materialId = value;
			// Every property below is computed from MaterialId on read and holds no value of its
			// own, so listeners must be told to fetch it again. The MaterialId notification itself
			// comes last, after all its dependents.
			NotifyOfPropertyChange(nameof(DomainKey));

            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(Product));

            NotifyOfPropertyChange(nameof(MaterialTypedId));
            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    public string MaterialType
    {
        get => _materialType;
        set
        {
            // Ordinal comparison treats null and null as equal, so assigning null twice raises no
            // notification.
            if (string.Equals(_materialType, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialType = value;
			// The type decides which of Ingredient, Recipe and Product returns a value and which
			// lookup path Material takes, so all of them are re-announced along with the Is flags.
			NotifyOfPropertyChange(nameof(DomainKey));

			NotifyOfPropertyChange(nameof(IsIngredient));
            NotifyOfPropertyChange(nameof(Ingredient));

            NotifyOfPropertyChange(nameof(Material));
            NotifyOfPropertyChange(nameof(Code));
            NotifyOfPropertyChange(nameof(Description));
            NotifyOfPropertyChange(nameof(ExtendedDescription));
            NotifyOfPropertyChange(nameof(Status));

            NotifyOfPropertyChange(nameof(IsRecipe));
            NotifyOfPropertyChange(nameof(Recipe));

            NotifyOfPropertyChange(nameof(IsProduct));
            NotifyOfPropertyChange(nameof(Product));

            NotifyOfPropertyChange(nameof(MaterialTypedId));

            NotifyOfPropertyChange(nameof(MaterialType));
        }
    }

    public bool IsConcentrate
    {
        get => _isConcentrate;
        set
        {
            if (_isConcentrate == value)
            {
                return;
            }

            _isConcentrate = value;
			NotifyOfPropertyChange(nameof(DomainKey));

			NotifyOfPropertyChange(nameof(IsConcentrate));
        }
    }

    public int? IngredientId
    {
        get => _ingredientId;
        set
        {
            // Lifted equality on int? treats null and null as equal and null and 0 as different,
            // so moving between null and 0 still notifies.
            if (value == _ingredientId)
            {
                return;
            }

            _ingredientId = value;
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }

    public int? SubRecipeId
    {
        get => _subRecipeId;
        set
        {
            if (value == _subRecipeId)
            {
                return;
            }

            _subRecipeId = value;
            NotifyOfPropertyChange(nameof(SubRecipeId));
        }
    }

    public double? Percentage
    {
        get => _percentage;
        set
        {
            // Lifted double? equality: assigning NaN always counts as a change, because NaN never
            // equals itself.
            if (value == _percentage)
            {
                return;
            }

            _percentage = value;
            NotifyOfPropertyChange(nameof(Percentage));
        }
    }

    public double? IngoingWeight
    {
        get => _ingoingWeight;
        set
        {
            if (value == _ingoingWeight)
            {
                return;
            }

            _ingoingWeight = value;
            NotifyOfPropertyChange(nameof(IngoingWeight));
        }
    }

    public bool IsIngredient => MaterialType == BestmixDomainType.Ingredient.Name;

    public string MaterialDescription
    {
        get => _materialDescription;
        set
        {
            if (string.Equals(_materialDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _materialDescription = value;
            NotifyOfPropertyChange(nameof(MaterialDescription));
        }
    }

    /// <summary>
    /// Excluded from System.Text.Json serialization. Only MaterialId and MaterialType are
    /// serialized, and the list object is looked up again on read.
    /// </summary>
    [JsonIgnore]
    public ListIngredient Ingredient => !IsIngredient ? null : GetListObject<ListIngredient>(MaterialId, true);

    public bool IsRecipe => MaterialType == BestmixDomainType.Recipe.Name;

    public bool IsProduct => MaterialType == BestmixDomainType.Product.Name;

    [JsonIgnore]
    public ListRecipe Recipe => !IsRecipe ? null : GetListObject<ListRecipe>(MaterialId, true);

    [JsonIgnore]
    public ListProduct Product => !IsProduct ? null : GetListObject<ListProduct>(MaterialId, true);

    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialType, MaterialId);

    [JsonIgnore]
    public string Code => Material.Code;

    [JsonIgnore]
    public string Description => Material.DescriptionOrNoDescription;

    [JsonIgnore]
    public string ExtendedDescription => Material.ExtendedDescriptionText;

    [JsonIgnore]
    public IMaterial Material => IsIngredient ? GetIngredientFromCache(MaterialId) : GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id) as IMaterial;


    private IMaterial GetIngredientFromCache(int id)
    {
        return GetListObject(BestmixDomainType.Ingredient.ListObjectType, id) as IMaterial;
    }

    [JsonIgnore]
    public NorrorelImage Image
    {
        get => _image;
        // Only RefreshImage assigns this. The static Equals handles a null on either side without
        // throwing.
        private set
        {
            if (Equals(_image, value))
            {
                return;
            }

            _image = value;
            NotifyOfPropertyChange(nameof(Image));
        }
    }

    public void RefreshImage()
    {
        // Parsed as IsProduct ? (ActiveVersion && !IsHistoricalProduct ? active-product image :
        // product image) : Material's image. For example, a product whose version is active but is
        // flagged historical gets the plain product image. A non-product whose lookup found
        // nothing gets a null image.
        Image = IsProduct ? Product.ActiveVersion && !IsHistoricalProduct ? BestmixDomainType.ActiveProduct.Image : BestmixDomainType.Product.Image : Material?.Image;
    }

    public string CustomerDescription
    {
        get => _customerDescription;
        set
        {
            if (string.Equals(_customerDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _customerDescription = value;
            NotifyOfPropertyChange(nameof(CustomerDescription));
        }
    }

    public string SiteDescription
    {
        get => _siteDescription;
        set
        {
            if (string.Equals(_siteDescription, value, StringComparison.Ordinal))
            {
                return;
            }

            _siteDescription = value;
            NotifyOfPropertyChange(nameof(SiteDescription));
        }
    }

    public int? Version
    {
        get => _version;
        set
        {
            if (value == _version)
            {
                return;
            }

            _version = value;
            NotifyOfPropertyChange(nameof(Version));
        }
    }

    public bool IsHistoricalProduct
    {
        get => _isHistoricalProduct;
        set
        {
            if (_isHistoricalProduct == value)
            {
                return;
            }

            _isHistoricalProduct = value;
            NotifyOfPropertyChange(nameof(IsHistoricalProduct));
        }
    }

    [JsonIgnore]
    public string Status => Material is IHasStatus hasStatus ? hasStatus.Status?.DescriptionOrNoDescription : null;

    /// <summary>
    /// HierarchicalKey and ParentHierarchicalKey are plain text values with ordinal change
    /// detection. No relation between them is checked here.
    /// </summary>
    public string HierarchicalKey
    {
        get => _hierarchicalKey;
        set
        {
            if (string.Equals(_hierarchicalKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _hierarchicalKey = value;
            NotifyOfPropertyChange(nameof(HierarchicalKey));
        }
    }

    public string ParentHierarchicalKey
    {
        get => _parentHierarchicalKey;
        set
        {
            if (string.Equals(_parentHierarchicalKey, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentHierarchicalKey = value;
            NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
        }
    }
}
