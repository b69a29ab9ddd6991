namespace Bestmix.Frontend.ViewModels.Interfaces;

/// <summary>
/// Data handed from the screen that starts a copy to the handler that runs once the copy exists
/// (see AfterRecipeCopiedArg).
/// </summary>
public interface IAfterEntityCopiedArg
{
}
