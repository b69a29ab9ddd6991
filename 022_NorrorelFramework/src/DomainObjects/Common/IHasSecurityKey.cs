/*
 * Exposes a read-only security key string.
 */
namespace Norrorel.Framework.DomainObjects.Common
{
    public interface IHasSecurityKey
    {
        string SecurityKey { get; }
    }
}
