/*
 * Exposes a read-only flag telling whether the implementer is pinned.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IPinnable
{
    public bool IsPinned { get; }
}
