using System.Collections;
using System.Collections.Generic;

namespace Norrorel.Framework.Scripting.Interfaces
{
  /// <summary>
  /// Untyped index values(may be non-primitive)
  /// </summary>
  public interface IIndexed<TIndex> : IEnumerable
  {
    /// <summary>
    /// The value is returned as object, so callers must cast it.
    /// </summary>
    object this[TIndex index] { set; get; }
  }

  /// <summary>
  /// Typed index values and defined collection value type.
  /// </summary>
  public interface IIndexed<TIndex, TRetVal> : IIndexed<TIndex>, IEnumerable<TRetVal>
  {
    /// <summary>
    /// Declared with new, this indexer hides the object indexer when the value type is known.
    /// </summary>
    new TRetVal this[TIndex index] { set; get; }
  }
}
