using Norrorel.Framework.Frontend.Classes.Ribbon;

namespace Norrorel.Framework.Frontend.Interfaces.Ribbon;

/// <summary>
/// A screen with ribbon items.
/// </summary>
public interface IHasRibbon
{
    NorrorelRibbonItemCollection RibbonItems { get; }
}
