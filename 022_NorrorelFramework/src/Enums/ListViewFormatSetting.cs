namespace Norrorel.Framework.Enums;

/// <summary>
/// ListViewFormatSetting is used to indicate a common formatting method for the display of domain data
/// eg in combboxes
/// </summary>
public enum ListViewFormatSetting
{
  /// <summary>
  /// Formatting of domain text in lists.
  /// </summary>
  None,
  WithDash,
  Bold,
  Italic,
  ItalicWithDash,
  Greyed,
  Version,
  WithPipe,
  NormalWithDash = WithDash,
  Header = Bold,
  Footer = Italic,
  NormalWithDashAndItalic = ItalicWithDash,
  BrackedFooter = Greyed,
  // The domain's other formats; the list view has no style of its own for them and shows them plain.
  AutomizedAsReferenceField_DontShowIfZero = WithPipe + 1,
  ToStringOrHtmlRender,
  ShortText,
  RightBorder,
  Normal = None,
  Tertiary = Greyed,
  GroupNames = RightBorder + 1,
  Auto
}
