/*
 * Returns nullable sequence numbers for a cell value or for a row, names the sequence field, and
 * flags forced inclusion and placement at the bottom.
 */
using Norrorel.Framework.Core;

namespace Norrorel.Framework.DynamicQueries;

public interface INorrorelSequencer
{
  string SequenceFieldName { get; }
  double? GetSequenceForValue(object cellvalue);
  double? GetSequenceForRow(object rowobject);
  bool IsForcedIncluded(object obj);
  bool ForceOnBottom { get; }
}
