/*
 * Holds a settable unblocked domain key string and a settable unblocked code string.
 */
namespace Norrorel.Framework.DomainObjects.Domainkeys;

public interface IHasUnblockedDomainKeyAndCode
{
  string UnblockedDomainKey { get; set; }
  string UnblockedCode { get; set; }
}
