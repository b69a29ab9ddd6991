namespace Norrorel.Framework.Enums
{
  /// <summary>
  /// How a dynamic property gets its value.
  /// </summary>
  public enum DynamicPropertyMode
  {
    /// <summary>
    /// Creates a (virtual) property on an object with the specified name, which is part of the structure.
    /// </summary>
    Virtual,

    /// <summary>
    /// Link the dynamic property to an actual property of a definable object.
    /// </summary>
    Object,

    /// <summary>
    /// Creates a (virtual) property  on an object with the specified name, which is not part of the strcutuer.
    /// Use case: a list of items to be shown in a table using dynamic columns, but the list may change.
    /// </summary>
    Indexed,
    /// <summary>
    /// DoubleIndexed has no comment here; it sits next to Indexed.
    /// </summary>
    DoubleIndexed,
    /// <summary>
    /// Asks the bytecode to retrieve the related property
    /// </summary>
    Relayed
  }
}
