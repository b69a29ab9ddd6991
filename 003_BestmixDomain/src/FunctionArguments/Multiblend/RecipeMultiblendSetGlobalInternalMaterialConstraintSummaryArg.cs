/*
 * Carries a value for one global internal material constraint summary, keyed by id, field type,
 * site and dimension, with the domain subtype given by name. Value is a nullable double, so null
 * can be passed.
 */
using Newtonsoft.Json;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg : CustomFunctionArgument
{
    public RecipeMultiblendSetGlobalInternalMaterialConstraintSummaryArg(int id,
        CombConstraintFieldType fieldType,
        string domainSubTypeName,
        int siteId,
        int dimensionId,
        double? value)
    {
        Id = id;
        FieldType = fieldType;
        SiteId = siteId;
        DimensionId = dimensionId;
        DomainSubTypeName = domainSubTypeName;
        Value = value;
    }

    public int Id { get; }
    public CombConstraintFieldType FieldType { get; }
    public string DomainSubTypeName { get; }

    /// <summary>
    /// Resolved from DomainSubTypeName on every read and skipped by JsonIgnore, so only the name is
    /// serialized.
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);
    public int SiteId { get; }
    public int DimensionId { get; }
    public double? Value { get; }
}
