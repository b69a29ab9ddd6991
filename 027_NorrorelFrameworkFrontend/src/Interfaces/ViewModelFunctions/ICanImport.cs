/*
 * Async import action paired with a CanImport flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanImport
{
    Task Import();
    bool CanImport { get; }
}
