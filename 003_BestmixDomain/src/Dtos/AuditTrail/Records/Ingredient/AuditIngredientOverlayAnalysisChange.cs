/*
 * Records one change to a nutrient value in an overlay analysis scoped to a site or a customer,
 * with nullable old and new numbers. Setters skip equal values and notify dependent lookups. The
 * nutrient, site and customer objects resolve from their ids when read, and the site and customer
 * only for ids above zero; none of them is serialized.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientOverlayAnalysisChange : OverwritableObjectWithListObjects
{
    private int _nutrientId;
    private int _siteId;
    private int _customerId;
    private double? _oldValue;
    private double? _newValue;

    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value)
            {
                return;
            }

            _nutrientId = value;
            // Nutrient is derived from this id, so it is notified together with it.
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value)
            {
                return;
            }

            _siteId = value;
            // Site depends on this id, including whether it is null, so it is notified first.
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    public int CustomerId
    {
        get => _customerId;
        set
        {
            if (_customerId == value)
            {
                return;
            }

            _customerId = value;
            // Customer depends on this id in the same way, so it is notified together with it.
            NotifyOfPropertyChange(nameof(Customer));
            NotifyOfPropertyChange(nameof(CustomerId));
        }
    }

    public double? OldValue
    {
        get => _oldValue;
        set
        {
            // Nullable.Equals counts two nulls as equal, so setting null over null does nothing,
            // while null over 2.5 notifies.
            if (Nullable.Equals(_oldValue, value))
            {
                return;
            }

            _oldValue = value;
            NotifyOfPropertyChange(nameof(OldValue));
        }
    }

    public double? NewValue
    {
        get => _newValue;
        set
        {
            if (Nullable.Equals(_newValue, value))
            {
                return;
            }

            _newValue = value;
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }

    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);


    [JsonIgnore]
    public ListSite Site => SiteId > 0 ? GetListObject<ListSite>(SiteId, true) : null;

    [JsonIgnore]
    public ListCustomer Customer => CustomerId > 0 ? GetListObject<ListCustomer>(CustomerId, true) : null;
}
