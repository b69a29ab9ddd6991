namespace CloneExtensions;

/// <summary>
/// Configuration flags for cloning an object.
/// </summary>
[Flags]
public enum CloningFlags
{
    /// <summary>
    /// No flags, i.e. a deep clone.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// Copy fields.
    /// </summary>
    Fields = 0x1,

    /// <summary>
    /// Copy properties.
    /// </summary>
    Properties = 0x2,

    /// <summary>
    /// Copy collection items.
    /// </summary>
    CollectionItems = 0x4,

    /// <summary>
    /// Perform a shallow copy, i.e. do not recursively clone attributes.
    /// </summary>
    Shallow = 0x8,
}
