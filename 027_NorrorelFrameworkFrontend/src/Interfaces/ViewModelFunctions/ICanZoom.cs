/*
 * Exposes the Zoomer object that handles a view model's zoom.
 */
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;

namespace Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

public interface ICanZoom
{
    Zoomer Zoomer { get; }
}
