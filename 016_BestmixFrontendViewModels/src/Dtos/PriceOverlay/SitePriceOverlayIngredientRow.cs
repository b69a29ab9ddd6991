/*
 * Site counterpart of the customer ingredient row: one ingredient's price overlays keyed by site
 * id, shown with one column per site. Ingredient and both units are resolved from their ids
 * through GetListObject on each read. The id setters raise notifications for every member derived
 * from them. The two selected-site flags come from the resolved ingredient and are exposed through
 * the site-flag interfaces, so the view can decide row by row whether cells are editable.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

/// <summary>Row for the site-specific ingredient-pricelist view (row = ingredient, columns = sites).
/// <para>Inherits availability/assignment to the currently selected site via
/// <see cref="IHasSiteAvailabilityFlag"/> / <see cref="IHasAssignedToSiteFlag"/>,
/// controlling cell editability in the view.</para></summary>
public class SitePriceOverlayIngredientRow : OverwritableObjectWithListObjects, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
{
    private int _ingredientId;
    public int IngredientId
    {
        get => _ingredientId;
        set
        {
            if (_ingredientId == value) return;
            _ingredientId = value;
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(DisplayUnit));
            // Both site flags read through Ingredient, so a new ingredient id can change them and
            // they are notified along with it.
            NotifyOfPropertyChange(nameof(IsAvailableForSelectedSite));
            NotifyOfPropertyChange(nameof(IsAssignedToSelectedSite));
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }
    
    public ListIngredient? Ingredient => GetListObject<ListIngredient>(IngredientId);
    
    private int _currencyId;
    public int CurrencyId
    {
        get => _currencyId;
        set
        {
            if (_currencyId == value) return;
            _currencyId = value;
            NotifyOfPropertyChange(nameof(CurrencyUnit));
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange(nameof(CurrencyId));
        }
    }
    
    public ListUnit? CurrencyUnit => GetListObject<ListUnit>(CurrencyId);
    
    private int _priceWeightUnitId;
    public int PriceWeightUnitId
    {
        get => _priceWeightUnitId;
        set
        {
            if (_priceWeightUnitId == value) return;
            _priceWeightUnitId = value;
            NotifyOfPropertyChange(nameof(PriceWeightUnit));
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange(nameof(PriceWeightUnitId));
        }
    }
    
    public ListUnit? PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

    private Dictionary<int, SitePriceOverlayValue> _overlaysBySiteId = [];
    public Dictionary<int, SitePriceOverlayValue> OverlaysBySiteId
    {
        get => _overlaysBySiteId;
        set
        {
            // This compares references, so only replacing the dictionary notifies HasPrices,
            // HasValues and HasChanges. Changing entries inside the existing dictionary does not.
            if (Equals(_overlaysBySiteId, value)) return;
            _overlaysBySiteId = value;
            NotifyOfPropertyChange(nameof(HasPrices));
            NotifyOfPropertyChange(nameof(HasValues));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OverlaysBySiteId));
        }
    }

    /// <summary>
    /// Uses the same layout as the customer row, and a missing unit or price base renders as empty
    /// text.
    /// </summary>
    public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
    
    /// <summary>
    /// Each of the three summaries is true if any site entry reports it, and false for an empty
    /// dictionary.
    /// </summary>
    public bool HasPrices => OverlaysBySiteId.Values.Any(x => x.HasPrice);
    
    public bool HasValues => OverlaysBySiteId.Values.Any(x => x.HasValue);
    
    public bool HasChanges => OverlaysBySiteId.Values.Any(x => x.HasChanges);
    
    /// <summary>
    /// Both site flags are left out of Json.NET serialization. Each is false whenever the
    /// ingredient id does not resolve to a list object.
    /// </summary>
    [JsonIgnore]
    public bool IsAvailableForSelectedSite => Ingredient?.IsAvailableForSelectedSite ?? false;
    
    [JsonIgnore]
    public bool IsAssignedToSelectedSite => Ingredient?.IsAssignedToSelectedSite ?? false;
}
