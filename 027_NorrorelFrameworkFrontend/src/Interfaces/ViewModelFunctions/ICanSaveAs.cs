/*
 * Save-as action whose visibility is reported apart from whether it is allowed.
 */
using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanSaveAs
{
    Task<bool> SaveAs();
    bool CanSaveAs { get; }
    bool SaveAsIsVisible { get; }
}
