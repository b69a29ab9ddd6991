/*
 * Exposes only whether changing the code is allowed.
 */
namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface IHasChangeCode
{
    bool AllowChangeCode { get; }
}
