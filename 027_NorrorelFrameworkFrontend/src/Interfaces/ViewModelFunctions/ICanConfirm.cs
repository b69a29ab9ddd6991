using System.Threading.Tasks;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

/// <summary>
/// Viewmodel support for confirming an input form pressing OK button ...
/// </summary>
public interface ICanConfirm
{
    /// <summary>
    /// Returns whether the confirmation succeeded.
    /// </summary>
    Task<bool> Confirm();
    bool CanConfirm { get; }
}
