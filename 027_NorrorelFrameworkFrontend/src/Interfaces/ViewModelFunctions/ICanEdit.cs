/*
 * Async edit action paired with a CanEdit flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanEdit
{
    Task Edit();
    bool CanEdit { get; }
}
