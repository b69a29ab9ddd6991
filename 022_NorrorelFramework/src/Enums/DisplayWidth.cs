namespace Norrorel.Framework.Enums;

/// <summary>
/// Width values; Auto is 0, the others fixed, for example Medium is 300.
/// </summary>
public enum DisplayWidth
{
  Auto,
  Small = 150, 
  Medium = 300,
  Large = 600,
  None = Auto,
  _0 = Auto,
  _600 = Large
}
