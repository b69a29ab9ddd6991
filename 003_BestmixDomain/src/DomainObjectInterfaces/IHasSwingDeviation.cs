/*
 * Exposes a get-only SwingDeviation alongside the framework domain key.
 */
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.Blobs.Swing.Deviations;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasSwingDeviation :  IHasDomainKey
    {
        SwingDeviation SwingDeviation { get; }
    }
}
