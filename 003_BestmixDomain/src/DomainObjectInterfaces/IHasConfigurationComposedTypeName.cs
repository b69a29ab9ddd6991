/*
 * Exposes a read-only composed type name string for configuration.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasConfigurationComposedTypeName
{
    string ConfigurationComposedTypeName { get; }
}
