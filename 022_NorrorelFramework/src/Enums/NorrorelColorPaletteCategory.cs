/*
 * Groups color palettes as custom, chart or system palettes.
 */
namespace Norrorel.Framework.Enums;

public enum NorrorelColorPaletteCategory
{
  Custom,
  Chart,
  System
}
