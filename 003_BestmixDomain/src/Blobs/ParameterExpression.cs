/*
 * Holds an optional expression text and reports the parameters it uses as blob references.
 * GetCustomBlobReferences passes the text to DomainParameterExpressionHelper.UsedEntities and
 * drops zero ids. The remaining ids become references of type Parameter with the Blocking delete
 * action. RemoveCustomBlobReference always throws a database NorrorelException, whatever type and
 * id it is given.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
namespace Bestmix.Domain.Blobs;

public class ParameterExpression : BlobObject, IHasCustomBlobReferences
{
    private string? expression;

    [DatabaseField]
    [JsonProperty("Expression")]
    public string? Expression
    {
        get => expression;
        set
        {
            // The comparison ignores case, so changing only the casing of the expression is not
            // stored.
            if (string.Equals(expression, value, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }
            expression = value;
            NotifyOfPropertyChange("HasExpression");
            NotifyOfPropertyChange("Expression");
        }
    }

    [JsonIgnore]
    [CheckBoxImages("Equation")]
    public bool HasExpression => Expression.IsNotNullOrEmpty();

    public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
    {
        var result = new EntityBlobReferenceCollection();

        // A null, empty or whitespace-only expression gives an empty collection.
        if (!string.IsNullOrWhiteSpace(Expression))
        {
            var parameterExpressionBlobHelper = new DomainParameterExpressionHelper();
            // Ids of 0 are dropped. If none remain, no reference is added.
            var parameterIdentifiers = parameterExpressionBlobHelper.UsedEntities(Expression).Where(x => x != 0);

            if (parameterIdentifiers.Any())
            {
                // Every id found shares this field name, the Parameter type and the Blocking
                // action.
                result.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, parameterIdentifiers, NorrorelForeignKeyDeleteAction.Blocking));
            }
        }

        return result;
    }

    public int RemoveCustomBlobReference(Norrorel.Framework.NorrorelEnums.NorrorelDomainType domainType, int id)
    {
        // This one cannot be removed
        throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Database, "Cannot remove a blocking relation on ParameterExpression");
    }
}
