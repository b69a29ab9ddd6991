/*
 * Stores a code with trailing whitespace removed; null stays null.
 */
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Helpers;

public class HasCodeHelper
{
    public void SetCode(IHasCode entity, string code)
    {
        entity.Code = code?.TrimEnd();
    }
}
