/*
 * Marks a color palette as either custom or predefined.
 */
namespace Norrorel.Framework.Enums;

public enum NorrorelColorPaletteType
{
  Custom,
  Predefined
}
