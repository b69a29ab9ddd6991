namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// Limit on running queued functions.
  /// </summary>
  public enum QueuedFunctionConcurrency
  {
    /// <summary>
    /// Allow unlimited running QFs from the same scriptfendalinper api
    /// </summary>
    UnlimitedRunningInstances,
    /// <summary>
    /// Only allow one running QF from the same scriptfendalinper api
    /// </summary>
    OneRunningInstancePerTenant
  }
}
