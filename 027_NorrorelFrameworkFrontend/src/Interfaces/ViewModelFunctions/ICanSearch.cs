/*
 * Async search action paired with a CanSearch flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSearch
{
    bool CanSearch { get; }
    Task Search();
}
