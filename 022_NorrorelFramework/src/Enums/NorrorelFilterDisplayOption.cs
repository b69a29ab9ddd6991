namespace Norrorel.Framework.Enums;

/// <summary>
/// Dropdown can show an image for each option.
/// </summary>
public enum NorrorelFilterDisplayOption
{
  Default,
  DropdownOptionImage,
  DropDown = DropdownOptionImage,
  // More names the callers use for the members above.
  WithPopup = DropdownOptionImage
}
