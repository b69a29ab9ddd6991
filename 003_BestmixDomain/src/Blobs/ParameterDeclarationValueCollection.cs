/*
 * Holds parameter declarations. It can look up the codes for one parameter, and WithoutEmpty keeps
 * only entries whose code list IsNullOrEmpty does not report.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
namespace Bestmix.Domain.Blobs;

public class ParameterDeclarationValueCollection : BlobValueCollection<ParameterDeclarationValue> 
{
    public ParameterDeclarationValueCollection()
    {
    }

    public ParameterDeclarationValueCollection(ParameterDeclarationValueCollection parameterDeclarationValueCollection)
        : base(parameterDeclarationValueCollection)
    {
    }

    public List<string> GetCodesByParameterId(int parameterId)
    {
        // A temporary value is built only to produce the same key that stored entries use.
        var parameterDeclarationValue = new ParameterDeclarationValue { ParameterId = parameterId };
        var item = GetByDomainKey(parameterDeclarationValue.DomainKey);
        // A missing entry, or one with null codes, gives a new empty list rather than null.
        return item?.ParameterFieldListCodes ?? [];
    }

    public override ParameterDeclarationValueCollection WithoutEmpty()
    {
        var result = new ParameterDeclarationValueCollection();
        result.AddRange(this.Where(x => !x.ParameterFieldListCodes.IsNullOrEmpty()));
        return result;
    }
}
