/*
 * Row for one material in a site price overlay grid, holding that material's overlay values keyed
 * by site id. The currency and price-weight unit ids are resolved to unit objects and joined into
 * a display string. The Has flags scan all overlays on each read. The site flags apply only when
 * the material is a ListIngredient; any other type reports false.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.IngredientPricelistOverlays;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

public class SitePriceOverlayMaterialRow<TListObject> : OverwritableObjectWithListObjects, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
    where TListObject : class, IListObject

{
    private readonly int _materialId;
    private readonly TListObject _material;
    private int                  _currencyId;
    private readonly int         _priceWeightUnitId;

    /// <summary>
    /// Keys are site ids. Starts empty, so every Has flag is false until overlays are added.
    /// </summary>
    private Dictionary<int, SitePriceOverlayValue> _overlaysBySiteId = new Dictionary<int, SitePriceOverlayValue>();

    public int MaterialId
    {
        get => _materialId;

        // Init-only, so these notifications can fire only inside an object initializer.
        init
        {
            if(_materialId == value)
            {
                return;
            }

            _materialId = value;
            NotifyOfPropertyChange();
        }
    }

    public TListObject Material
    {
        get => _material;

        init
        {
            if(Equals(_material, value))
            {
                return;
            }

            _material = value;
            // The display unit and both site flags read Material, so they are refreshed with it.
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange(nameof(IsAvailableForSelectedSite));
            NotifyOfPropertyChange(nameof(IsAssignedToSelectedSite));

            NotifyOfPropertyChange();
        }
    }

    public int CurrencyId
    {
        get => _currencyId;

        set
        {
            if(_currencyId == value)
            {
                return;
            }

            _currencyId = value;
            // CurrencyId is the only unit id that can change after construction, so this is the
            // path that updates the displayed unit text.
            NotifyOfPropertyChange(nameof(CurrencyUnit));
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange();
        }
    }

    public ListUnit? CurrencyUnit => GetListObject<ListUnit>(_currencyId);

    public int PriceWeightUnitId
    {
        get => _priceWeightUnitId;

        init
        {
            if(_priceWeightUnitId == value)
            {
                return;
            }

            _priceWeightUnitId = value;
            NotifyOfPropertyChange(nameof(PriceWeightUnit));
            NotifyOfPropertyChange(nameof(DisplayUnit));
            NotifyOfPropertyChange();
        }
    }

    public ListUnit? PriceWeightUnit => GetListObject<ListUnit>(_priceWeightUnitId);

    public Dictionary<int, SitePriceOverlayValue> OverlaysBySiteId
    {
        get => _overlaysBySiteId;

        set
        {
            // Equals here compares references. Assigning a different dictionary notifies even when
            // its contents match, while changing the current dictionary in place raises nothing.
            if(Equals(_overlaysBySiteId, value))
            {
                return;
            }

            _overlaysBySiteId = value;
            NotifyOfPropertyChange(nameof(HasPrices));
            NotifyOfPropertyChange(nameof(HasValues));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// For example, with currency "Euro", weight unit "Ton" and a material that is not an
    /// ingredient, this gives "Euro / Ton " with a trailing space. Missing units leave empty
    /// segments around the slash.
    /// </summary>
    public string? DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {(Material as ListIngredient)?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

    /// <summary>
    /// Any returns false on an empty dictionary, so a row without overlays has no prices, values or
    /// changes.
    /// </summary>
    public bool HasPrices  => _overlaysBySiteId.Values.Any(x => x.HasPrice);
    public bool HasValues  => _overlaysBySiteId.Values.Any(x => x.HasValue);
    public bool HasChanges => _overlaysBySiteId.Values.Any(x => x.HasChanges);

    [JsonIgnore]
    public bool IsAvailableForSelectedSite => Material is ListIngredient { IsAvailableForSelectedSite : true };

    [JsonIgnore]
    public bool IsAssignedToSelectedSite => Material is ListIngredient { IsAssignedToSelectedSite : true };
}
