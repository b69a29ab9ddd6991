/*
 * Holds the selection for a price list calculation: a price list, a customer and a site (-1 when
 * unset), and a set of ingredient ids. Each setter raises a notification only when the value
 * changes.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Dtos;

public class PriceListCalculationData : BlobObject
{
    private int _priceListId;
    private int _customerId = -1;
    private int _siteId = -1;
    private HashSet<int> _ingredientIds = new();

    public PriceListCalculationData()
    {
    }

    public int PriceListId
    {
        get => _priceListId;

        set
        {
            if (_priceListId == value)
            {
                return;
            }

            _priceListId = value;
            NotifyOfPropertyChange();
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
            NotifyOfPropertyChange();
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
            NotifyOfPropertyChange();
        }
    }

    public HashSet<int> IngredientIds
    {
        get => _ingredientIds;

        set
        {
            // Equals on a HashSet compares references. Assigning a new set with the same ids still
            // notifies, while adding or removing ids in the current set notifies nothing.
            if (Equals(_ingredientIds, value))
            {
                return;
            }

            _ingredientIds = value;
            NotifyOfPropertyChange();
        }
    }
}
