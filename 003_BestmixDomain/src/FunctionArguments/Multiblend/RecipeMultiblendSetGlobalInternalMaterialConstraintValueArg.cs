/*
 * Sets a boolean Value on a global internal material constraint for one material at a site and
 * dimension, with ApplyStock as a second flag. The subtype is stored as a name, and its typed form
 * is looked up on demand.
 */
using Newtonsoft.Json;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalInternalMaterialConstraintValueArg(int id,
        string domainSubTypeName,
        NorrorelTypedId materialTypedId,
        int siteId,
        int dimensionId,
        bool value,
        bool applyStock)
    {
        Id = id;
        DomainSubTypeName = domainSubTypeName;
        MaterialTypedId = materialTypedId;
        Value = value;
        SiteId = siteId;
        DimensionId = dimensionId;
        ApplyStock = applyStock;
    }

    public int Id { get; }
    public string DomainSubTypeName { get; }

    /// <summary>
    /// Not serialized by Newtonsoft.Json; each read calls GetByName again, so only
    /// DomainSubTypeName round-trips through JSON.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
    public int SiteId { get; }
    public int DimensionId { get; }
    public NorrorelTypedId MaterialTypedId { get; }
    public bool Value { get; }
    public bool ApplyStock { get; }
}
