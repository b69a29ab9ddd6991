/*
 * Async delete action paired with a CanDelete flag.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanDelete
{
    Task Delete();
    bool CanDelete { get; }
}
