/*
 * Generic form of the customer price row, used for ingredients, recipes and products, with
 * TListObject as the list-object type of the material. The currency and weight-unit objects are
 * looked up from their ids. The material object is not resolved from MaterialId but handed in once
 * through an init accessor. The two are therefore set independently, and changing MaterialId later
 * leaves Material and DisplayUnit unchanged. Overlays per customer id feed HasOverlays and
 * HasChanges.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

/// <summary>Row for the customer price overlay (ingredients/recipes/products). MaterialId instead
/// of IngredientId, otherwise symmetric to <see cref="CustomerPriceOverlayIngredientRow"/>.</summary>
public class CustomerPriceOverlayMaterialRow<TListObject> : OverwritableObjectWithListObjects where TListObject : class, IListObject
{
    private int _materialId;
    public int MaterialId
    {
        get => _materialId;
        set
        {
            // Only MaterialId itself is notified, because no other member of this row reads it.
            if (_materialId == value) return;
            _materialId = value;
            NotifyOfPropertyChange(nameof(MaterialId));
        }
    }

    /// <summary>List object of the material shown in this row.</summary>
    public TListObject? Material
    {
        get;
        init
        {
            // field is the property's own backing storage and starts null. An init with null is
            // skipped, while a non-null value raises notifications for DisplayUnit and Material.
            if (Equals(field, value)) return;
            field = value;
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange(nameof(Material));
        }
    }
    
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
            // This compares references, so replacing the dictionary notifies the summary flags but
            // editing its entries in place does not.
            if (Equals(_overlaysByCustomerId, value)) return;
            _overlaysByCustomerId = value;
            NotifyOfPropertyChange(nameof(HasOverlays));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OverlaysByCustomerId));
        }
    }

    /// <summary>
    /// The price-base suffix appears only when Material is a ListIngredient. For recipe and product
    /// rows the cast yields null, so the text ends after the weight unit with a trailing space.
    /// </summary>
    public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {(Material as ListIngredient)?.PriceBase?.TranslateToken?.TokenTranslatedValue}";
    
    public bool HasOverlays => OverlaysByCustomerId.Values.Any(x => x.BaseValue != null);
    
    /// <summary>
    /// True as soon as any one customer entry reports changes, and false for an empty dictionary.
    /// </summary>
    public bool HasChanges => OverlaysByCustomerId.Values.Any(x => x.HasChanges);
}
