/*
 * Holds one recipe's production settings at one site, as a domain object keyed by recipe ID and
 * site ID. Every settable property follows the same pattern. It compares the new value with the
 * stored one and returns early when they match. Otherwise it stores the value and raises change
 * notifications, first for members computed from it (key, security key, resolved list objects,
 * display text) and last for the property itself. Recipe and Site are looked up from the current
 * IDs on each read, so they follow any ID change without being stored.
 */
namespace Bestmix.Domain.DomainObjects;

using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using ListObjects.Formulas;
using ListObjects;

public sealed class RecipeProductionProperty :
    DomainObject,
    IHasProductionProperties,
    IHasReasonForChange,
    IHasSiteIdAndOriginalSiteId
{
    #region Properties

    #region Properties: Overrides

    /// <summary>
    /// Computed on each read from RecipeId then SiteId, matching their DomainKeyField positions 1
    /// and 2; both ID setters announce it.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(RecipeId, SiteId);

    /// <summary>
    /// Depends on SiteId alone, so only the SiteId setter announces it; changing RecipeId leaves
    /// the security key as it was.
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(SiteId);

    #endregion
    #region Properties: DomainKey parts

    /// <summary>
    /// Backing field of RecipeId; assigning it directly skips the notifications that DomainKey,
    /// Recipe and DisplayValue listeners rely on.
    /// </summary>
    int recipeId;

    private int siteId;

    /// <summary>
    /// Recipe ID part of the domain key
    /// </summary>
    [RequiredField]
    [DomainKeyField(1)]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldTokenAttribute(nameof(BestmixToken.Field_Recipe))]
    [ProtectedField]
    public int RecipeId
    {
        get => recipeId;
        set
        {
            // Reassigning the same ID, for example 5 over 5, returns here and raises no
            // notifications.
            if (recipeId == value)
            {
                return;
            }

            recipeId = value;

            // Members computed from the ID are announced before RecipeId itself; Recipe and
            // DisplayValue must be re-read because both depend on the new ID.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    /// <summary>
    /// Looked up through GetListObject on every read, keyed by RecipeId; JsonIgnore keeps it out of
    /// JSON, so only the ID is serialized.
    /// </summary>
    [FieldTokenAttribute(nameof(BestmixToken.Field_Recipe))]
    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

    /// <summary>
    /// SiteId part of the domain key
    /// </summary>
    [RequiredField]
    [DomainKeyField(2)]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Site))]
    [ProtectedField]
    public int SiteId
    {
        get => siteId;
        set
        {
            if (siteId == value)
            {
                return;
            }

            siteId = value;

            // SiteId feeds DomainKey, SecurityKey, Site and DisplayValue, so each is announced,
            // with SiteId itself last.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(SecurityKey));
            NotifyOfPropertyChange(nameof(Site));
            NotifyOfPropertyChange(nameof(DisplayValue));
            NotifyOfPropertyChange(nameof(SiteId));
        }
    }

    /// <summary>
    /// Resolved from SiteId on each read like Recipe, and likewise left out of JSON.
    /// </summary>
    [FieldToken(nameof(BestmixToken.Field_Site))]
    [AlwaysAvailableField]
    [JsonIgnore]
    public ListSite Site => GetListObject<ListSite>(SiteId);

    private int originalSiteId;

    /// <summary>
    /// Kept apart from SiteId: changing it raises only its own notification and touches neither
    /// DomainKey nor SecurityKey.
    /// </summary>
    public int OriginalSiteId
    {
        get => originalSiteId;

        set
        {
            if (originalSiteId == value)
            {
                return;
            }

            originalSiteId = value;

            NotifyOfPropertyChange(nameof(OriginalSiteId));
        }
    }

    #endregion
    #region Properties: Not overwritable

    /// <inheritdoc />
    [JsonIgnore]
    public override string DisplayValue => $"{Recipe?.Code} - {Recipe?.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {Site?.DescriptionOrNoDescription}";

    private bool isAvailable;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Available))]
    public bool IsAvailable
    {
        get => isAvailable;
        set
        {
            if (isAvailable == value)
            {
                return;
            }

            isAvailable = value;
            NotifyOfPropertyChange(nameof(IsAvailable));
        }
    }

    private double? threshold;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Threshold))]
    public double? Threshold
    {
        get => threshold;
        set
        {
            // object.Equals on two double? values treats null as equal to null and a boxed NaN as
            // equal to NaN, so reassigning either raises nothing, while 1.0 over null does notify.
            if (Equals(threshold, value))
            {
                return;
            }

            threshold = value;
            NotifyOfPropertyChange(nameof(Threshold));
        }
    }

    private double? visualThreshold;

    /// <summary>
    /// Carries no DatabaseField or FieldToken attribute, unlike Threshold; nothing here copies one
    /// of the two into the other.
    /// </summary>
    [AlwaysAvailableField]
    public double? VisualThreshold
    {
        get => visualThreshold;
        set
        {
            if (Equals(visualThreshold, value))
            {
                return;
            }

            visualThreshold = value;
            NotifyOfPropertyChange(nameof(VisualThreshold));
        }
    }

    private double? capacity;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Capacity))]
    public double? Capacity
    {
        get => capacity;
        set
        {
            if (Equals(capacity, value))
            {
                return;
            }

            capacity = value;
            NotifyOfPropertyChange(nameof(Capacity));
        }
    }

    private double? visualCapacity;

    /// <summary>
    /// Has no attributes at all, not even the AlwaysAvailableField that VisualThreshold and
    /// VisualRoundingFactor carry.
    /// </summary>
    public double? VisualCapacity
    {
        get => visualCapacity;
        set
        {
            if (Equals(visualCapacity, value))
            {
                return;
            }

            visualCapacity = value;
            NotifyOfPropertyChange(nameof(VisualCapacity));
        }
    }

    private string roundingFactor;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_RoundingFactor))]
    public string RoundingFactor
    {
        get => roundingFactor;
        set
        {
            // Ordinal comparison is case-sensitive and tells null from empty, so "0.5" to "0.50"
            // or null to "" each count as a change and notify.
            if (string.Equals(roundingFactor, value, StringComparison.Ordinal))
            {
                return;
            }

            roundingFactor = value;
            NotifyOfPropertyChange(nameof(RoundingFactor));
        }
    }

    private string visualRoundingFactor;

    [AlwaysAvailableField]
    public string VisualRoundingFactor
    {
        get => visualRoundingFactor;
        set
        {
            if (string.Equals(visualRoundingFactor, value, StringComparison.Ordinal))
            {
                return;
            }

            visualRoundingFactor = value;
            NotifyOfPropertyChange(nameof(VisualRoundingFactor));
        }
    }

    private string scale;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Scale))]
    public string Scale
    {
        get => scale;
        set
        {
            if (string.Equals(scale, value, StringComparison.Ordinal))
            {
                return;
            }

            scale = value;
            NotifyOfPropertyChange(nameof(Scale));
        }
    }

    private int? dosingOrder;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_DosingOrder))]
    public int? DosingOrder
    {
        get => dosingOrder;
        set
        {
            // Nullable int equality: null equals null, but null and 0 differ, so clearing a value
            // of 0 still notifies.
            if (dosingOrder == value)
            {
                return;
            }

            dosingOrder = value;
            NotifyOfPropertyChange(nameof(DosingOrder));
        }
    }

    private int? bin;

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Bin))]
    public int? Bin
    {
        get => bin;
        set
        {
            if (bin == value)
            {
                return;
            }

            bin = value;
            NotifyOfPropertyChange(nameof(Bin));
        }
    }

    private string reasonForChange;

    /// <summary>
    /// Unlike the other settings, ReasonForChange has no AlwaysAvailableField attribute.
    /// </summary>
    [DatabaseField]
    [FieldToken(nameof(BestmixToken.Field_ReasonForChange))]
    public string ReasonForChange
    {
        get => reasonForChange;
        set
        {
            if (string.Equals(reasonForChange, value, StringComparison.Ordinal))
            {
                return;
            }

            reasonForChange = value;
            NotifyOfPropertyChange(nameof(ReasonForChange));
        }
    }

    #endregion
    #endregion
}
