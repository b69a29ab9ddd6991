/*
 * Gives image sizes as their edge length in pixels, from Small at 16 to BackgroundLarge at 256,
 * with Custom as 1 and many alias names.
 */
namespace Norrorel.Framework.Enums;

public enum NorrorelImageSize
{
  /// <summary>
  /// No member is 0, so default(NorrorelImageSize) matches no name and its ToString prints 0.
  /// </summary>
  Custom = 1,
  Small = 16,
  Size20 = 20,
  Medium = 24,
  Large = 32,
  Size48 = 48,
  ExtraLarge = 64,
  Size100 = 100,
  BackgroundSmall = 128,
  BackgroundLarge = 256,
  Image32 = Large,
  Size128 = BackgroundSmall,
  Size256 = BackgroundLarge,
  Size16 = Small,
  X16 = Small,
  Image16 = Small,
  px16 = Small,
  w16px = Small,
  _16 = Small,
  Size16x16 = Small,
  Image_16x16 = Small,
  Icon16 = Small,
  Smaller = Small,
  VerySmall = Small,
  /// <summary>
  /// Standard and Normal are Small (16), not Medium (24).
  /// </summary>
  Standard = Small,
  Normal = Small,
  printFile = Small,
  Image_24x24 = Medium,
  Size32 = Large,
  ImageSize32 = Large,
  Image_32x32 = Large,
  // More names the callers use for the members above.
  Px_16 = Small, Small16 = Small, Size16X16 = Small, Width16 = Small, TreeView = Small,
  A32 = Large, Width32 = Large, _32 = Large, Size32x32 = Large,
  Size64 = ExtraLarge, Image64 = ExtraLarge,
  Px_100 = Size100, X100 = Size100
}
