using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// Viewmodel support for possible dirty controls that need to be corrected before closing
/// </summary>
public interface ICanClose
{
    /// <summary>
    /// Returns false to keep the screen open.
    /// </summary>
    Task<bool> CanClose();
}
