/*
 * Async copy action paired with a flag telling whether copying is allowed.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanCopy
{
    Task Copy();
    bool CanCopy { get; }
}
