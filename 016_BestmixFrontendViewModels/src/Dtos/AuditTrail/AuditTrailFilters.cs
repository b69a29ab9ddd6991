/*
 * Holds the audit trail filter criteria as a bindable object. Every setter compares the new value
 * with the stored one, returns early when they are equal, and otherwise stores it and raises a
 * property change notification. From and Till hold the stored times, while FromLocalTime and
 * TillLocalTime convert them for display and write back through From and Till. UserId and
 * DimensionId keep only ids, and User and Dimension are looked up from them on every read, so
 * their setters also notify those dependent names.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.AuditTrail;

public class AuditTrailFilters : OverwritableObjectWithListObjects
{
    /// <summary>
    /// Backing value for From, written from the local-time property after ToUniversalTime.
    /// </summary>
    private DateTime? _from;
    private DateTime? _till;
    private int? _userId;
    private int? _dimensionId;
    private List<object> _viewSelection = new();
    private ListSite? _site;
    private ListCustomer? _customer;
    private string? _search;
    private NorrorelObservableCollection<AuditTrailIngredientSubTabs> _ingredientSubtabs = new();
    private NorrorelObservableCollection<AuditTrailRecipeSubTabs> _recipeSubtabs = new();
    private NorrorelObservableCollection<AuditTrailProductionOrderSubTabs> _productionOrderSubtabs = new();

    public DateTime? From
    {
        get => _from;
        set
        {
            // Nullable comparison: null equals null, and a null against a value counts as a
            // change.
            if (_from == value)
                return;

            _from = value;
            // FromLocalTime has no field of its own and is computed from From, so bindings on it
            // must be told to re-read here.
            NotifyOfPropertyChange("FromLocalTime");
            NotifyOfPropertyChange();
        }
    }

    public DateTime? Till
    {
        get => _till;
        set
        {
            if (_till == value)
                return;

            _till = value;
            NotifyOfPropertyChange("TillLocalTime");
            NotifyOfPropertyChange();
        }
    }

    /// <summary>Local time representation of <see cref="From"/> for UI binding.</summary>
    public DateTime? FromLocalTime
    {
        // Example: in a zone at UTC+2, a stored 08:00 reads back as 10:00; null stays null.
        get => From?.ToLocalTime();
        set
        {
            // The comparison goes through the converted getter, so entering the same local time
            // again is a no-op.
            if (FromLocalTime == value)
                return;

            // Writing through From rather than _from also raises the From and FromLocalTime
            // notifications. Example: at UTC+2, entering 10:00 stores 08:00.
            From = value?.ToUniversalTime();
            NotifyOfPropertyChange();
        }
    }

    /// <summary>Local time representation of <see cref="Till"/> for UI binding.</summary>
    public DateTime? TillLocalTime
    {
        get => Till?.ToLocalTime();
        set
        {
            if (TillLocalTime == value)
                return;

            // Writing through Till raises the Till and TillLocalTime notifications, the same as on
            // the From side.
            Till = value?.ToUniversalTime();
            NotifyOfPropertyChange();
        }
    }

    public List<object> ViewSelection
    {
        get => _viewSelection;
        set
        {
            // For a List this is a reference comparison, so a new list with equal contents still
            // notifies, and changing the current list in place raises nothing.
            if (Equals(_viewSelection, value))
                return;

            _viewSelection = value;
            NotifyOfPropertyChange();
        }
    }

    [ForeignKeyId("User", NorrorelForeignKeyDeleteAction.SetNullOnDelete)]
    public int? UserId
    {
        get => _userId;
        set
        {
            if (_userId == value)
                return;

            _userId = value;
            // User is derived from this id and has no setter, so its notification has to come from
            // here.
            NotifyOfPropertyChange("User");
            NotifyOfPropertyChange();
        }
    }

    /// <summary>
    /// Recomputed on every read from UserId, with no cached value.
    /// </summary>
    public ListUser? User => GetListObject<ListUser>(UserId, true);

    [ForeignKeyId("Dimension", NorrorelForeignKeyDeleteAction.SetNullOnDelete)]
    public int? DimensionId
    {
        get => _dimensionId;
        set
        {
            if (_dimensionId == value)
                return;

            _dimensionId = value;
            // Dimension is derived from DimensionId in the same way as User, so it is notified
            // here too.
            NotifyOfPropertyChange("Dimension");
            NotifyOfPropertyChange();
        }
    }

    public ListDimension? Dimension => GetListObject<ListDimension>(DimensionId, true);

    /// <summary>
    /// Starts as true, so general analysis values show until the flag is cleared.
    /// </summary>
    private bool _showGeneralAnalysisValues = true;
    public bool ShowGeneralAnalysisValues
    {
        get => _showGeneralAnalysisValues;
        set
        {
            if (_showGeneralAnalysisValues == value) return;
            _showGeneralAnalysisValues = value;
            NotifyOfPropertyChange();
        }
    }

    public ListSite? Site
    {
        get => _site;

        set
        {
            if(Equals(_site, value))
                return;

            _site = value;
            NotifyOfPropertyChange();
        }
    }
    
    public ListCustomer? Customer
    {
        get => _customer;

        set
        {
            if (Equals(_customer, value))
                return;

            _customer = value;
            NotifyOfPropertyChange();
        }
    }

    public string? Search
    {
        get => _search;
        set
        {
            // Ordinal comparison: a case-only edit such as "abc" to "ABC" counts as a change, and
            // null equals null.
            if (string.Equals(_search, value, StringComparison.Ordinal))
                return;

            _search = value;
            NotifyOfPropertyChange();
        }
    }

    public NorrorelObservableCollection<AuditTrailIngredientSubTabs> IngredientSubtabs
    {
        get => _ingredientSubtabs;
        set
        {
            if (Equals(_ingredientSubtabs, value))
                return;

            _ingredientSubtabs = value;
            NotifyOfPropertyChange();
        }
    }

    public NorrorelObservableCollection<AuditTrailRecipeSubTabs> RecipeSubtabs
    {
        get => _recipeSubtabs;
        set
        {
            if (Equals(_recipeSubtabs, value))
                return;

            _recipeSubtabs = value;
            NotifyOfPropertyChange();
        }
    }

    public NorrorelObservableCollection<AuditTrailProductionOrderSubTabs> ProductionOrderSubtabs
    {
        get => _productionOrderSubtabs;
        set
        {
            if (Equals(_productionOrderSubtabs, value))
                return;

            _productionOrderSubtabs = value;
            NotifyOfPropertyChange();
        }
    }
}
