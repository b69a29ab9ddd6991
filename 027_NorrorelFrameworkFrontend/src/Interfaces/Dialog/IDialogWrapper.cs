namespace Norrorel.Framework.Frontend.Interfaces.Dialog;

/// <summary>
/// A dialog wrapper is like a wrapping paper for a content of another type (wrapped viewmodel)
/// </summary>
public interface IDialogWrapper
{
    /// <summary>
    /// The content shown inside this wrapper.
    /// </summary>
    IDialogWrappable WrappedViewModel { get; set; }
}
