/*
 * Holds one site's price overlay for an ingredient: a price, a fixed cost, and minimum and maximum
 * values. Each is stored as a base value and shown through a scaled Visual counterpart. Price and
 * fixed cost scale by ConversionFactor, and minimum and maximum scale by ConsumptionFactor; both
 * factors start at 1, and writing a Visual value divides it back into the base value. The Original
 * and Current persisted values are snapshots that HasChanges compares. The replace methods write
 * their result through the Visual setters and then copy the base value into the Current snapshot.
 * Setters return early on equal values and otherwise notify each computed property that reads
 * them, so HasChanges, HasPrice, HasMinMax and HasValue stay current for bindings.
 */
using System;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
namespace Bestmix.Domain.Dtos.IngredientPricelistOverlays;
public class SitePriceOverlayValue : OverwritableObjectWithListObjects
{
    private int _siteId;

    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value) return;
            _siteId = value;
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    /// <summary>
    /// Looked up from SiteId on each read; the SiteId setter notifies Site so bindings on it
    /// refresh.
    /// </summary>
    public ListSite Site => GetListObject<ListSite>(SiteId);

    /// <summary>
    /// OriginalPersistedValue and CurrentPersistedValue form the price pair that HasChanges
    /// compares, not BaseValue, so editing BaseValue alone does not mark the overlay as changed
    /// until the Current snapshot is updated.
    /// </summary>
    private double? _originalPersistedValue;

    public double? OriginalPersistedValue
    {
        get => _originalPersistedValue;
        set
        {
            if (_originalPersistedValue == value) return;
            _originalPersistedValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OriginalPersistedValue));
        }
    }

    private double? _currentPersistedValue;

    public double? CurrentPersistedValue
    {
        get => _currentPersistedValue;
        set
        {
            if (_currentPersistedValue == value) return;
            _currentPersistedValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(CurrentPersistedValue));
        }
    }

    private double? _originalFixedCostValue;

    public double? OriginalFixedCostValue
    {
        get => _originalFixedCostValue;
        set
        {
            if (_originalFixedCostValue == value) return;
            _originalFixedCostValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OriginalFixedCostValue));
        }
    }

    private double? _currentFixedCostValue;

    public double? CurrentFixedCostValue
    {
        get => _currentFixedCostValue;
        set
        {
            if (_currentFixedCostValue == value) return;
            _currentFixedCostValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(CurrentFixedCostValue));
        }
    }

    /// <summary>
    /// Minimum and maximum have no Current snapshot: HasChanges compares OriginalMinimumValue
    /// directly with MinimumBaseValue, which is why the MinimumBaseValue setter notifies
    /// HasChanges.
    /// </summary>
    private double? _originalMinimumValue;

    public double? OriginalMinimumValue
    {
        get => _originalMinimumValue;
        set
        {
            if (_originalMinimumValue == value) return;
            _originalMinimumValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OriginalMinimumValue));
        }
    }

    private double? _minimumBaseValue;

    public double? MinimumBaseValue
    {
        get => _minimumBaseValue;
        set
        {
            if (_minimumBaseValue == value) return;
            _minimumBaseValue = value;
            NotifyOfPropertyChange(nameof(VisualMinimumValue));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(HasMinMax));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(MinimumBaseValue));
        }
    }

    private double? _originalMaximumValue;

    public double? OriginalMaximumValue
    {
        get => _originalMaximumValue;
        set
        {
            if (_originalMaximumValue == value) return;
            _originalMaximumValue = value;
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(OriginalMaximumValue));
        }
    }

    private double? _maximumBaseValue;

    public double? MaximumBaseValue
    {
        get => _maximumBaseValue;
        set
        {
            if (_maximumBaseValue == value) return;
            _maximumBaseValue = value;
            NotifyOfPropertyChange(nameof(VisualMaximumValue));
            NotifyOfPropertyChange(nameof(HasChanges));
            NotifyOfPropertyChange(nameof(HasMinMax));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(MaximumBaseValue));
        }
    }

    private double? _baseValue;

    public double? BaseValue
    {
        get => _baseValue;
        set
        {
            if (_baseValue == value) return;
            _baseValue = value;
            NotifyOfPropertyChange(nameof(VisualValue));
            NotifyOfPropertyChange(nameof(HasPrice));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(BaseValue));
        }
    }

    private double? _fixedCostBaseValue;

    public double? FixedCostBaseValue
    {
        get => _fixedCostBaseValue;
        set
        {
            if (_fixedCostBaseValue == value) return;
            _fixedCostBaseValue = value;
            NotifyOfPropertyChange(nameof(VisualFixedCostValue));
            NotifyOfPropertyChange(nameof(HasPrice));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(FixedCostBaseValue));
        }
    }

    /// <summary>
    /// Defaults to 1 so displayed and base values match until a factor is set; a null factor makes
    /// VisualValue and VisualFixedCostValue null, and writing either then stores null as the base.
    /// </summary>
    private double? _conversionFactor = 1;

    public double? ConversionFactor
    {
        get => _conversionFactor;
        set
        {
            if (_conversionFactor == value) return;
            _conversionFactor = value;
            NotifyOfPropertyChange(nameof(VisualValue));
            NotifyOfPropertyChange(nameof(VisualFixedCostValue));
            NotifyOfPropertyChange(nameof(ConversionFactor));
        }
    }

    /// <summary>
    /// Same default of 1, but it scales only minimum and maximum, never price or fixed cost.
    /// </summary>
    private double? _consumptionFactor = 1;

    public double? ConsumptionFactor
    {
        get => _consumptionFactor;
        set
        {
            if (_consumptionFactor == value) return;
            _consumptionFactor = value;
            NotifyOfPropertyChange(nameof(VisualMinimumValue));
            NotifyOfPropertyChange(nameof(VisualMaximumValue));
            NotifyOfPropertyChange(nameof(ConsumptionFactor));
        }
    }

    public double? VisualValue
    {
        // Example: BaseValue 2 and ConversionFactor 1000 show 2000; setting VisualValue to 1500
        // stores BaseValue 1.5. Either operand null yields null.
        get => BaseValue * ConversionFactor;
        set
        {
            // Comparing against the scaled value skips rewriting BaseValue when the displayed
            // figure is unchanged; the BaseValue setter then raises the dependent notifications.
            if (VisualValue == value) return;
            BaseValue = value / ConversionFactor;
            NotifyOfPropertyChange(nameof(VisualValue));
        }
    }

    public double? VisualFixedCostValue
    {
        get => FixedCostBaseValue * ConversionFactor;
        set
        {
            if (VisualFixedCostValue == value) return;
            FixedCostBaseValue = value / ConversionFactor;
            NotifyOfPropertyChange(nameof(VisualFixedCostValue));
        }
    }

    public double? VisualMinimumValue
    {
        // Example: MinimumBaseValue 4 with ConsumptionFactor 0.5 shows 2, and writing 3 stores a
        // base of 6.
        get => MinimumBaseValue * ConsumptionFactor;
        set
        {
            if (VisualMinimumValue == value) return;
            MinimumBaseValue = value / ConsumptionFactor;
            NotifyOfPropertyChange(nameof(VisualMinimumValue));
        }
    }

    public double? VisualMaximumValue
    {
        get => MaximumBaseValue * ConsumptionFactor;
        set
        {
            if (VisualMaximumValue == value) return;
            MaximumBaseValue = value / ConsumptionFactor;
            NotifyOfPropertyChange(nameof(VisualMaximumValue));
        }
    }

    private bool _hasChosenSite;

    /// <summary>
    /// Gates only HasMinMax: minimum and maximum count as a value only once a site has been chosen,
    /// whereas prices count regardless.
    /// </summary>
    public bool HasChosenSite
    {
        get => _hasChosenSite;
        set
        {
            if (_hasChosenSite == value) return;
            _hasChosenSite = value;
            NotifyOfPropertyChange(nameof(HasMinMax));
            NotifyOfPropertyChange(nameof(HasValue));
            NotifyOfPropertyChange(nameof(HasChosenSite));
        }
    }

    private bool _isReadonly;

    public bool IsReadonly
    {
        get => _isReadonly;
        set
        {
            if (_isReadonly == value) return;
            _isReadonly = value;
            NotifyOfPropertyChange(nameof(IsReadonly));
        }
    }

    private int? _inheritedFromSiteId;

    /// <summary>
    /// Cleared by ReplacePriceValue; otherwise only stored and notified here.
    /// </summary>
    public int? InheritedFromSiteId
    {
        get => _inheritedFromSiteId;
        set
        {
            if (_inheritedFromSiteId == value) return;
            _inheritedFromSiteId = value;
            NotifyOfPropertyChange(nameof(InheritedFromSiteId));
        }
    }

    /// <summary>
    /// Starts the replace logic from the currently displayed VisualValue.
    /// </summary>
    public void ReplacePriceValue(string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue = null)
    {
        ReplacePriceValue(VisualValue, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);
    }

    /// <summary>
    /// The helper computes the new displayed value from the start value, the option name, the input
    /// and the optional old value. The result goes through VisualValue so it is converted into a
    /// base value.
    /// </summary>
    public void ReplacePriceValue(double? originalValue, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue)
    {
        var replacedValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace(originalValue, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);

        // Must run before the copy below: CurrentPersistedValue takes BaseValue, which holds the
        // replaced figure only after VisualValue has converted and stored it.
        VisualValue = replacedValue;
        // When it is about the persisted value it is also about the overlay index
        CurrentPersistedValue = BaseValue;
        //reset this value (see the pricelist viewmodel). Otherwise you cannot delete a site-price that is filled in using the replace method
        InheritedFromSiteId = null;

    }

    /// <summary>
    /// Same flow as the price path, applied to the fixed cost and always starting from the current
    /// VisualFixedCostValue.
    /// </summary>
    public void ReplaceFixedCostValue(string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue = null)
    {
        double? replacedValue = Norrorel.Framework.Helpers.GridValueReplaceLogicHelper.Replace(VisualFixedCostValue, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);

        // Set first so FixedCostBaseValue holds the converted result before it is copied into
        // CurrentFixedCostValue.
        VisualFixedCostValue = replacedValue;
        // When it is about the persisted value it is also about the overlay index
        CurrentFixedCostValue = FixedCostBaseValue;
    }

    /// <summary>
    /// True when any of the four pairs differs beyond what EqualsWithinTolerance accepts. Price and
    /// fixed cost compare Original against Current snapshots, while minimum and maximum compare
    /// Original against the base values.
    /// </summary>
    public bool HasChanges => !OriginalPersistedValue.EqualsWithinTolerance(CurrentPersistedValue) ||
          !OriginalFixedCostValue.EqualsWithinTolerance(CurrentFixedCostValue) ||
          !OriginalMinimumValue.EqualsWithinTolerance(MinimumBaseValue) ||
          !OriginalMaximumValue.EqualsWithinTolerance(MaximumBaseValue);

    /// <summary>
    /// Reads the base values, not the Current snapshots, so a price entered but not yet copied into
    /// CurrentPersistedValue still counts.
    /// </summary>
    public bool HasPrice => BaseValue.HasValue || FixedCostBaseValue.HasValue;

    /// <summary>
    /// Example: MinimumBaseValue 5 with HasChosenSite false gives false, so HasValue then depends
    /// only on HasPrice.
    /// </summary>
    public bool HasMinMax => HasChosenSite && (MinimumBaseValue.HasValue || MaximumBaseValue.HasValue);

    public bool HasValue => HasPrice || HasMinMax;
}
