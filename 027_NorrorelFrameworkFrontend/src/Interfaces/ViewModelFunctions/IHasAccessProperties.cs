/*
 * Create, read, update and delete access flags, plus a method to notify that they changed.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasAccessProperties
{
    bool HasAccessCreate { get; }
    bool HasAccessRead { get; }
    bool HasAccessUpdate { get; }
    bool HasAccessDelete { get; }
    void NotifyHasAccessProperties();
}
