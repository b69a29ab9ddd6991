/*
 * Async subscribe action paired with a CanSubscribe flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSubscribe
{
    bool CanSubscribe { get; }
    Task Subscribe();
}
