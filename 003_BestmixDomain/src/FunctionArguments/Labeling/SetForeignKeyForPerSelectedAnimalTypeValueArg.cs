/*
 * Names one per-animal-type value by domain key and foreign-key name, and carries the id to set on
 * it. The id is nullable, so null can be passed.
 */
#nullable disable
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Labeling;

public class SetForeignKeyForPerSelectedAnimalTypeValueArg : CustomFunctionArgument
{
    public SetForeignKeyForPerSelectedAnimalTypeValueArg(string domainKey, string foreignKeyName, int? foreignKeyId)
    {
        DomainKey = domainKey;
        ForeignKeyName = foreignKeyName;
        ForeignKeyId = foreignKeyId;
    }

    public string DomainKey { get; set; }
    public string ForeignKeyName { get; set; }
    public int? ForeignKeyId { get; set; }
}
