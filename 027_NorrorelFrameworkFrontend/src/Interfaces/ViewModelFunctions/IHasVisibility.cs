/*
 * Exposes a read-only flag telling whether the implementer is visible.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasVisibility
{
    public bool IsVisible { get; }
}
