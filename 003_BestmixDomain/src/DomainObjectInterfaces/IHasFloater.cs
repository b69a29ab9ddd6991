/*
 * Contract for a nullable floater id, its type name and a concentrate flag.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFloater
    {
        int? FloaterId { get; set; }

        string? FloaterTypeName { get; set; }

        bool FloaterIsConcentrate { get; set; }
    }
}
