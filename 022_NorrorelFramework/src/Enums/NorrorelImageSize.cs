namespace Norrorel.Framework.Enums;

/// <summary>
/// Values are pixel sizes, for example Medium is 24 and Large is 32; Custom is 1.
/// </summary>
public enum NorrorelImageSize
{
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
  Size256 = BackgroundLarge
}
