/*
 * Lets a view model report whether allowed deviation is shown.
 */
namespace Bestmix.Frontend.ViewModels.Procision;

public interface IHasAllowedDeviation
{
    bool ShowAllowedDeviation { get; }
}
