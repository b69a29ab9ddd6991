using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanOpenViewMode
{
    /// <summary>
    /// Open a read-only view for a domainmodel object
    /// </summary>
    Task OpenViewMode();
    /// <summary>
    /// Does this viewmodel support the OpenVieMode function?
    /// </summary>
    bool CanOpenViewMode { get; }
}
