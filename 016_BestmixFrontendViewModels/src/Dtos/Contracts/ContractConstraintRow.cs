/*
 * Provides a bindable row for one contract constraint, tying a site id and an optional dimension
 * id to a Use flag and a visual minimum and maximum. Site and Dimension are looked up from their
 * ids through GetListObject. Security and permission values are computed from both list objects,
 * and their setters only accept the value they already have. Each id setter raises notifications
 * for every property computed from that id so bound views refresh. The row is built either empty
 * for JSON or from a ContractConstraint.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos.Contracts;

public sealed class ContractConstraintRow : OverwritableObjectWithListObjects, IHasSite, IHasDimension, ISecurityItem
{
    private int _siteId;
    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    public int SiteId
    {
        get => _siteId;
        set
        {
            // An unchanged id returns early, so no notifications are raised.
            if (_siteId == value)
                return;

            _siteId = value;
            // Site, the security flag and every permission property are computed from SiteId, so
            // each is announced as changed along with the id.
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(BlockedBySecurity));
            NotifyOfPropertyChange(nameof(Permission));
            NotifyOfPropertyChange(nameof(HasReadPermission));
            NotifyOfPropertyChange(nameof(HasUpdatePermission));
            NotifyOfPropertyChange(nameof(HasDeletePermission));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    private int? _dimensionId;
    [JsonIgnore]
    public ListDimension? Dimension => GetListObject<ListDimension>(DimensionId);

    [JsonIgnore]
    public string DimensionDescriptionOrNoDescription => Dimension?.DescriptionOrNoDescription ?? "";

    public int? DimensionId
    {
        get => _dimensionId;
        set
        {
            // Equals treats two nulls as equal and compares boxed values otherwise, which handles
            // the nullable id without a separate null check.
            if (Equals(_dimensionId, value))
                return;

            _dimensionId = value;
            // Dimension, its description text and all security members depend on DimensionId, so
            // each gets a notification.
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

    private bool _use = true;
    public bool Use
    {
        get => _use;
        set
        {
            if (_use == value)
                return;

            _use = value;
            NotifyOfPropertyChange(nameof(Use));
        }
    }

    private double? _visualMinimum;
    public double? VisualMinimum
    {
        get => _visualMinimum;
        set
        {
            if (Equals(_visualMinimum, value))
                return;

            _visualMinimum = value;
            NotifyOfPropertyChange(nameof(VisualMinimum));
        }
    }

    private double? _visualMaximum;
    public double? VisualMaximum
    {
        get => _visualMaximum;
        set
        {
            if (Equals(_visualMaximum, value))
                return;

            _visualMaximum = value;
            NotifyOfPropertyChange(nameof(VisualMaximum));
        }
    }

    /// <summary>
    /// Stays at 4 unless set explicitly, because the ContractConstraint constructor never assigns
    /// it.
    /// </summary>
    private int _numberOfDecimals = 4;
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
    public ContractConstraintRow() { }

    public ContractConstraintRow(ContractConstraint constraint)
    {
        SiteId = constraint.SiteId;
        // The constraint marks "no dimension" as -1 and the row stores that as null. For example,
        // -1 becomes null, Dimension then resolves to null, and every dimension check falls back
        // to the site alone.
        DimensionId = constraint.DimensionId == -1 ? null : constraint.DimensionId;
        Use = constraint.Use;
        VisualMinimum = constraint.VisualMinimum;
        VisualMaximum = constraint.VisualMaximum;
    }

    [JsonIgnore]
    public bool BlockedBySecurity
    {
        // Blocked if the site or the dimension is blocked. With no dimension, the site decides.
        get => Site.BlockedBySecurity || (Dimension?.BlockedBySecurity ?? false);
        set
        {
            if (BlockedBySecurity == value)
                return;

            // The value is derived, so assigning the current value does nothing and any other
            // value throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
    [JsonIgnore]
    public EntityPermission Permission
    {
        // Intersects site and dimension permissions. For example, site Read|Update with dimension
        // Read gives Read. With no dimension, the site's permission is masked to Read, Update,
        // Delete, ProductDevelopment and Finance.
        get => Site.Permission & (Dimension?.Permission ?? EntityPermission.Read | EntityPermission.Update | EntityPermission.Delete | EntityPermission.ProductDevelopment | EntityPermission.Finance);
        set
        {
            if (Permission == value)
                return;

            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True only when the site grants the permission and the dimension, if present, grants it too.
    /// A missing dimension counts as granting.
    /// </summary>
    [JsonIgnore]
    public bool HasReadPermission => Site.HasReadPermission && (Dimension?.HasReadPermission ?? true);
    [JsonIgnore]
    public bool HasUpdatePermission => Site.HasUpdatePermission && (Dimension?.HasUpdatePermission ?? true);
    [JsonIgnore]
    public bool HasDeletePermission => Site.HasDeletePermission && (Dimension?.HasDeletePermission ?? true);
}
