/*
 * Async save returning a bool result, paired with a CanSave flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSave
{
    Task<bool> Save();
    bool CanSave { get; }
}
