/*
 * Provides a bindable price row for one site, showing a display unit, an optional site cost and a
 * total price. Both data constructors compute the total once from the contract's visual price,
 * with nulls counted as zero. Security and permissions come from the site alone, are looked up
 * through its id, and their setters only accept the value they already have. A change to SiteId
 * raises notifications for the site and every property derived from it.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Dtos.Contracts;

public sealed class ContractPriceRow : OverwritableObjectWithListObjects, IHasSite, ISecurityItem
{
    private int _siteId;
    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    public int SiteId
    {
        get => _siteId;
        set
        {
            if (_siteId == value)
                return;

            _siteId = value;
            // Every security and permission property reads through Site, so all of them are
            // announced when the id changes.
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    private string _displayUnit;
    public string DisplayUnit
    {
        get => _displayUnit;
        set
        {
            // Compares ordinally, so only an exact character match counts as unchanged and skips
            // notification.
            if (string.Equals(_displayUnit, value, StringComparison.Ordinal))
                return;

            _displayUnit = value;
            NotifyOfPropertyChange(nameof(DisplayUnit));
        }
    }

    private double? _visualCost;
    public double? VisualCost
    {
        get => _visualCost;
        set
        {
            if (Equals(_visualCost, value))
                return;

            _visualCost = value;
            NotifyOfPropertyChange(nameof(VisualCost));
        }
    }

    private double? _visualTotalPrice;
    public double? VisualTotalPrice
    {
        get => _visualTotalPrice;
        set
        {
            if (Equals(_visualTotalPrice, value))
                return;

            _visualTotalPrice = value;
            NotifyOfPropertyChange(nameof(VisualTotalPrice));
        }
    }

    /// <summary>
    /// Stays at 2 because neither data constructor assigns it.
    /// </summary>
    private int _numberOfDecimals = 2;
    public int NumberOfDecimals
    {
        get => _numberOfDecimals;
        set
        {
            if (_numberOfDecimals == value)
                return;

            _numberOfDecimals = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }

    [JsonConstructor]
    public ContractPriceRow()
    {
    }

    public ContractPriceRow(ContractSiteCost siteCost, WorkingDataSet wds, double? contractVisualPrice)
    {
        SiteId = siteCost.SiteId;
        DisplayUnit = GetDisplayUnit(wds);
        VisualCost = siteCost.VisualCost;
        // Total is the contract price plus the site cost, with null treated as 0. For example,
        // 10.5 plus 2 gives 12.5, and both null gives 0. It is computed once and not updated if
        // VisualCost changes later.
        VisualTotalPrice = (contractVisualPrice ?? 0) + (VisualCost ?? 0);
    }

    /// <summary>
    /// Used when there is no site cost: VisualCost stays null and the total is just the contract
    /// price, or 0 when that is null.
    /// </summary>
    public ContractPriceRow(int siteId, WorkingDataSet wds, double? contractVisualPrice)
    {
        SiteId = siteId;
        DisplayUnit = GetDisplayUnit(wds);
        VisualTotalPrice = contractVisualPrice ?? 0;
    }

    /// <summary>
    /// Builds "currency / weight unit" from the working data set. A missing currency or unit
    /// interpolates as empty text, so both missing yield " / ".
    /// </summary>
    private static string GetDisplayUnit(WorkingDataSet wds) => $"{wds.Currency?.DescriptionOrNoDescription} / {wds.PriceWeightUnit?.DescriptionOrNoDescription}";

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        get => Site.BlockedBySecurity;
        set
        {
            if (BlockedBySecurity == value)
                return;

            // Derived from the site, so any attempt to change the value throws
            // NotSupportedException. Re-assigning the current value is a no-op.
            throw new NotSupportedException();
        }
    }
    [JsonIgnore]
    public EntityPermission Permission
    {
        get => Site.Permission;
        set
        {
            if (Permission == value)
                return;

            throw new NotSupportedException();
        }
    }

    [JsonIgnore]
    public bool HasReadPermission => Site.HasReadPermission;
    [JsonIgnore]
    public bool HasUpdatePermission => Site.HasUpdatePermission;
    [JsonIgnore]
    public bool HasDeletePermission => Site.HasDeletePermission;
}
