/*
 * Cancel action with a CanCancel flag; unlike most siblings, Cancel is synchronous.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanCancel
{
    void Cancel();
    bool CanCancel { get; }
}
