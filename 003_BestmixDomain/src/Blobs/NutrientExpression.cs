/*
 * Stores a nutrient formula as text and reports the nutrients it refers to as references that
 * restrict deleting those nutrients; removing such a reference is refused.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Blobs;

public class NutrientExpression : BlobObject, IHasCustomBlobReferences
{
    private string _expression;

    [DatabaseField, JsonProperty("Expression")]
    public string Expression {
        get => _expression;
        set
        {
            if (string.Equals(_expression, value)) return;
            _expression = value;
            NotifyOfPropertyChange(nameof(HasExpression));
            NotifyOfPropertyChange(nameof(Expression));
        }
    }

    [JsonIgnore, CheckBoxImages("Equation")]
    public bool HasExpression => Expression.IsNotNullOrEmpty();

    /// <summary>
    /// A null or whitespace-only expression yields an empty collection. Otherwise the helper lists
    /// the entity ids used in the text, zeros are dropped, and one nutrient reference set under the
    /// given field name is merged in only when at least one id remains.
    /// </summary>
    public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName) {
        var result = new EntityBlobReferenceCollection();
        if (!string.IsNullOrWhiteSpace(Expression)) {
            var helper = new DomainNutrientExpressionHelper();
            var ids = helper.UsedEntities(Expression).Where(x => x != 0);
            if (ids.Any())
                result.Merge(new EntityBlobReferenceCollection(
                    blobFieldName, BestmixDomainType.Nutrient, ids,
                    NorrorelForeignKeyDeleteAction.RestrictDelete));
        }

        return result;
    }

    public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id) {
        // Always throws, so references derived from the expression cannot be removed through this
        // method.
        throw new
            NorrorelException(NorrorelExceptionCode.Database,
                $"Cannot remove a blocking relation on {nameof(NutrientExpression)}");
    }
}
