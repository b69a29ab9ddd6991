/*
 * Records one change to an ingredient production property, optionally at a site, with field name
 * and old and new values as text. Setters return early when the value is equal and raise change
 * notifications otherwise. Only the site has a lookup property, resolved from SiteId when read and
 * kept out of JSON.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientProductionPropertyChange : OverwritableObjectWithListObjects
{
    private int _ingredientProductionPropertyId;
    private int _siteId;
    private string _fieldName;
    private string _oldValue;
    private string _newValue;

    public int IngredientProductionPropertyId
    {
        get => _ingredientProductionPropertyId;
        set
        {
            if (_ingredientProductionPropertyId == value)
            {
                return;
            }

            _ingredientProductionPropertyId = value;
            // No derived lookup depends on this id, so only the id itself is notified.
            NotifyOfPropertyChange(nameof(IngredientProductionPropertyId));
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
            // Site depends on this id, including whether it is null, so it is notified before the
            // id.
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    public string FieldName
    {
        get => _fieldName;
        set
        {
            // Case-insensitive, so a rename that only changes casing is ignored.
            if (string.Equals(_fieldName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _fieldName = value;
            NotifyOfPropertyChange(nameof(FieldName));
        }
    }

    public string OldValue
    {
        get => _oldValue;
        set
        {
            // Text values compare ignoring case: "High" replacing "high" keeps the old text and
            // sends no notification.
            if (string.Equals(_oldValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _oldValue = value;
            NotifyOfPropertyChange(nameof(OldValue));
        }
    }

    public string NewValue
    {
        get => _newValue;
        set
        {
            // Same rule for the new value: an equal value apart from case returns early.
            if (string.Equals(_newValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _newValue = value;
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }

    [JsonIgnore]
    public ListSite Site => SiteId > 0 ? GetListObject<ListSite>(SiteId, true) : null;
}
