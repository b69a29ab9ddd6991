namespace Norrorel.Framework.Enums;

/// <summary>
/// Corner where the overlay image is drawn.
/// </summary>
public enum NorrorelImageOverlayPosition
{
  BottomLeft,
  TopLeft,
  TopRight,
  BottomRight,
  Right = BottomRight,
  // More names the callers use for the members above.
  RightTop = TopRight
}
