/*
 * Expression text in two forms: UserExpressionInDb is get-only, while UserExpression is settable.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUserExpression :
        IHasId,
        IHasCode
    {
        string UserExpressionInDb { get; }

        string UserExpression { get; set; }
    }
}
