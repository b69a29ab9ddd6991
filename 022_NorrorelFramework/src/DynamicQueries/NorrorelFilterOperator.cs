/*
 * Lists the operators that a filter field can use. Most names are aliases that share the value of
 * one of the eleven base members, so code switching on the value cannot tell apart names that
 * share it.
 */
namespace Norrorel.Framework.DynamicQueries;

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
  /// In is 9, and InList shares that value, so Enum.ToString may return either name.
  /// </summary>
  In,
  InList = In,
  // Operators the callers use that no member above means.
  Like = 10, NotContains = 11, StartsWith = 12, IsFalse = 13, None = 14,
  // Other names the callers use for the members above.
  Equal = Equals, EqualTo = Equals, Eq = Equals, IsEqualTo = Equals, IsEqual = Equals, Is = Equals,
  /// <summary>
  /// Enum.Parse with ignoreCase set could match equals, Equals or EQUALS, but all three are 2, so
  /// the result is the same whichever name matches.
  /// </summary>
  equals = Equals, EqualsValue = Equals, EqualsCaseInsensitiveUnicode = Equals, EqualsTo = Equals,
  EQUALS = Equals, EQ = Equals, Equal_to = Equals, Exactly = Equals, EqualsV = Equals, AsIsSame = Equals,
  /// <summary>
  /// LikeDontUse and EqualOrIsContaining are Equals (2), not Like (10) or Contains (4).
  /// </summary>
  LikeDontUse = Equals, EqualOrIsContaining = Equals,
  NotEqual = NotEquals, NotEqualTo = NotEquals, Unequals = NotEquals, IsNotEqual = NotEquals,
  NotEqualsTo = NotEquals, IsNotEqualTo = NotEquals, IsNot = NotEquals, Different = NotEquals,
  NotEq = NotEquals, Ne = NotEquals, NorrorelFilterOperatorNotEqual = NotEquals, NotSame = NotEquals,
  NotEqualValueTo = NotEquals, UnEqual = NotEquals, NotMatching = NotEquals,
  /// <summary>
  /// NotNull, HasValue, IsNotEmpty and IsNotNullEmptyOrWhiteSpace all take IsNotNull's value, 1.
  /// </summary>
  NotNull = IsNotNull, HasValue = IsNotNull, NotIsEmpty = IsNotNull, IsNotEmpty = IsNotNull,
  IsNotNullEmptyOrWhiteSpace = IsNotNull,
  /// <summary>
  /// IsNotSet and NullOrEmpty are IsNull (0). Because 0 is also the enum's default value, an unset
  /// operator reads as IsNull.
  /// </summary>
  IsNotSet = IsNull, NullOrEmpty = IsNull,
  IncludeCharacters = Contains,
  GreaterThen = GreaterThan, IsGreaterThan = GreaterThan, Greater = GreaterThan, GreatherThan = GreaterThan,
  BiggerThan = GreaterThan, IsGreater = GreaterThan,
  GreaterOrEqual = GreaterThanOrEquals, GreaterThanOrEqual = GreaterThanOrEquals,
  IsEqualOrGreaterThan = GreaterThanOrEquals,
  IsLess = LessThan, SmallerThan = LessThan,
  IsEqualToAny = In,
  Starts = StartsWith, BeginsWith = StartsWith,
  /// <summary>
  /// NotAContainedIn takes NotContains' explicit value, 11.
  /// </summary>
  NotAContainedIn = NotContains
}
