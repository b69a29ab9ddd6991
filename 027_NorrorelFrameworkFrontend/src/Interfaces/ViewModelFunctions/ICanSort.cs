/*
 * Async sort action paired with a CanSort flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSort
{
    bool CanSort { get; }
    Task Sort();
}
