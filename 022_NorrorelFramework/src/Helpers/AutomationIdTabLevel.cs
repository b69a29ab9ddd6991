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
    SubTab = SubTabLevel
  }
}
