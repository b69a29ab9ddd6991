namespace Norrorel.Framework.Enums;

/// <summary>
/// Area a function permission belongs to.
/// </summary>
public enum FunctionPermissionCategory
{
  System,
  Navigation,
  ApiFunction,
  Data,
  Tab,
  Function,
  // Other names the callers use for the members above.
  Administrative = System, None = System
}
