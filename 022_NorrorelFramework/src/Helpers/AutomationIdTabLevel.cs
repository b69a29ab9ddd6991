namespace Norrorel.Framework.Helpers
{
  /// <summary>
  /// Level of the UI used when building automation ids.
  /// </summary>
  public enum AutomationIdTabLevel
  {
    Default,
    ApplicationNavigationTopLevel,
    OverviewAndEntityEditLevel,
    TabLevel,
    SubTabLevel,
    Tab = TabLevel,
    SubTab = SubTabLevel,
    // More names the callers use for the members above.
    ApplicationLevel = ApplicationNavigationTopLevel,
    EntityLevel = OverviewAndEntityEditLevel,
    SubEntityLevel = TabLevel,
    SubSubEntityLevel = SubTabLevel
  }
}
