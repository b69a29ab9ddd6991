/*
 * Async print action paired with a CanPrint flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanPrint
{
    bool CanPrint { get; }
    Task Print();
}
