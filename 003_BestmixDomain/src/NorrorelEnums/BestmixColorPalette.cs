using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// It adds nothing to the base palette, so all behaviour comes from NorrorelColorPalette.
    /// </summary>
    public class BestmixColorPalette : NorrorelColorPalette
    {
    }
}
