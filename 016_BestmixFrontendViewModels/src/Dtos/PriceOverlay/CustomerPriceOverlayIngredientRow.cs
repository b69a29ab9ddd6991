/*
 * Holds one ingredient's price overlays keyed by customer id, for a table where each row is an
 * ingredient and each column a customer. The row stores only ids. Ingredient, CurrencyUnit and
 * PriceWeightUnit are looked up through GetListObject on every read. Each id setter therefore
 * raises change notifications for the lookups and for DisplayUnit, so bound cells read them again.
 * HasOverlays and HasChanges are computed over the per-customer values.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

/// <summary>Row for the customer-specific ingredient-pricelist view (row = ingredient, columns = customers).</summary>
public class CustomerPriceOverlayIngredientRow : OverwritableObjectWithListObjects
{
    private int _ingredientId;
    public int IngredientId
    {
        get => _ingredientId;
        set
        {
            // Assigning the same id again returns early, so no notifications are raised.
            if (_ingredientId == value) return;
            _ingredientId = value;
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(DisplayUnit));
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

    private Dictionary<int, CustomerPriceOverlayValue> _overlaysByCustomerId = [];
    public Dictionary<int, CustomerPriceOverlayValue> OverlaysByCustomerId
    {
        get => _overlaysByCustomerId;
        set
        {
            // Dictionary does not override Equals, so this compares references. Assigning a new
            // dictionary notifies even if its contents match. Adding or replacing entries in the
            // existing dictionary raises nothing for HasOverlays or HasChanges.
            if (Equals(_overlaysByCustomerId, value)) return;
            _overlaysByCustomerId = value;
            NotifyOfPropertyChange(nameof(HasOverlays));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OverlaysByCustomerId));
        }
    }

    /// <summary>
    /// Each of the three parts is optional, and a failed lookup becomes empty text. With no
    /// currency, weight unit or price base, the result is " / " followed by a trailing space.
    /// </summary>
    public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
    
    /// <summary>
    /// False for an empty dictionary, or when every customer entry has a null BaseValue.
    /// </summary>
    public bool HasOverlays => OverlaysByCustomerId.Values.Any(x => x.BaseValue != null);
    
    public bool HasChanges => OverlaysByCustomerId.Values.Any(x => x.HasChanges);
}
