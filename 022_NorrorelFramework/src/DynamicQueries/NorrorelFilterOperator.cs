namespace Norrorel.Framework.DynamicQueries;

/// <summary>
/// The operators after the marker are numeric comparisons.
/// </summary>
public enum NorrorelFilterOperator
{
  IsNull,
  IsNotNull,
  Equals,
  NotEquals,
  Contains,
  // numeric options:
  GreaterThan,
  GreaterThanOrEquals,
  LessThan,
  LessThanOrEquals,
  /// <summary>
  /// In compares against a set of values.
  /// </summary>
  In,
  InList = In
}
