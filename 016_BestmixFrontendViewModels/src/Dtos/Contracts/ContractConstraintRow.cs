using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Contracts;

/// <summary>
/// Contract constraint row. Security comes from the site combined with the optional dimension.
/// Derived list objects are left out of JSON, and only the ids are stored.
/// </summary>
public sealed class ContractConstraintRow : OverwritableObjectWithListObjects, IHasSite, IHasDimension, ISecurityItem
{
    private int dkkz;
    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    /// <summary>
    /// All security members depend on the site, so each one is raised again when the site changes.
    /// </summary>
    public int SiteId
    {
        get => dkkz;
        set
        {
            if (dkkz == value)
                return;

            dkkz = value;
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    private int? dkla;
    [JsonIgnore]
    public ListDimension? Dimension => GetListObject<ListDimension>(DimensionId);

    [JsonIgnore]
    public string DimensionDescriptionOrNoDescription => Dimension?.DescriptionOrNoDescription ?? "";

    /// <summary>
    /// A null dimension means no restriction from the dimension side, and the security members are
    /// raised again.
    /// </summary>
    public int? DimensionId
    {
        get => dkla;
        set
        {
            if (Equals(dkla, value))
                return;

            dkla = value;
            NotifyOfPropertyChange(nameof(Dimension));
            NotifyOfPropertyChange(nameof(DimensionDescriptionOrNoDescription));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(DimensionId));
        }
    }

    private bool dklb = true;
    public bool Use
    {
        get => dklb;
        set
        {
            if (dklb == value)
                return;

            dklb = value;
            NotifyOfPropertyChange(nameof(Use));
        }
    }

    private double? dklc;
    public double? VisualMinimum
    {
        get => dklc;
        set
        {
            if (Equals(dklc, value))
                return;

            dklc = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    private double? dkld;
    public double? VisualMaximum
    {
        get => dkld;
        set
        {
            if (Equals(dkld, value))
                return;

            dkld = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    /// <summary>
    /// Defaults to 4 decimals. The constructor that takes a constraint does not copy this value.
    /// </summary>
    private int dkle = 4;
    public int NumberOfDecimals
    {
        get => dkle;
        set
        {
            if (dkle == value)
                return;

            dkle = value;
            NotifyOfPropertyChange(nameof(NumberOfDecimals));
        }
    }

    [JsonConstructor]
    public ContractConstraintRow() { }

    public ContractConstraintRow(ContractConstraint constraint)
    {
        SiteId = constraint.SiteId;
        // -1 in the constraint stands for no dimension and becomes null here.
        DimensionId = constraint.DimensionId == -1 ? null : constraint.DimensionId;
        Use = constraint.Use;
        VisualMinimum = constraint.VisualMinimum;
        VisualMaximum = constraint.VisualMaximum;
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        // Blocked if either the site or the dimension is blocked.
        get => Site.BlockedBySecurity || (Dimension?.BlockedBySecurity ?? false);
        set
        {
            if (BlockedBySecurity == value)
                return;

            // Read-only in practice. Setting the current value does nothing, and any other value
            // throws.
            throw new NotSupportedException();
        }
    }
    [JsonIgnore]
    public EntityPermission Permission
    {
        // With no dimension, the full permission set is used so that the site permissions pass
        // through unchanged. With a dimension, only the flags both allow are kept.
        get => Site.Permission & (Dimension?.Permission ?? EntityPermission.Read | EntityPermission.Update | EntityPermission.Delete | EntityPermission.ProductDevelopment | EntityPermission.Finance);
        set
        {
            if (Permission == value)
                return;

            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A missing dimension counts as granting the permission.
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission => Site.HasReadPermission && (Dimension?.HasReadPermission ?? true);
    [JsonIgnore]
    public bool HasUpdatePermission => Site.HasUpdatePermission && (Dimension?.HasUpdatePermission ?? true);
    [JsonIgnore]
    public bool HasDeletePermission => Site.HasDeletePermission && (Dimension?.HasDeletePermission ?? true);
}
