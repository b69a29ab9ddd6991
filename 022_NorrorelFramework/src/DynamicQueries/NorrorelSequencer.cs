/*
 * Orders rows by the position of a key value in a list the caller supplies. The constructor maps
 * each id to its index. Both lookup methods return that index as a double, or null when the lookup
 * has no value. The key is read from a row by reflection on the property named by the expression.
 * An optional bool property marks rows as force-included.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DynamicQueries
{
    public class NorrorelSequencer<TRow, TProp> : INorrorelSequencer
    {
        private readonly Dictionary<TProp, int?> _idToSequenceMap;
        private readonly PropertyInfo _forcedIncludeProperty;
        private readonly PropertyInfo _sequencePropertyInfo;

        public NorrorelSequencer(Expression<Func<TRow, TProp>> sequenceFieldProperty, IList<TProp> sequencedIds, Expression<Func<TRow, bool>> forceIncludeProperty = null, bool forcedOnBottom = true)
        {
            SequenceFieldName = sequenceFieldProperty?.PropertyPath();
            Ensure.NotNull(SequenceFieldName, "SequencefieldName canot be null");
            // GetProperty looks up a public property on TRow by the exact name that PropertyPath
            // returned.
            _sequencePropertyInfo = typeof(TRow).GetProperty(SequenceFieldName);
            Ensure.NotNull(_sequencePropertyInfo, $"Cannot find a property '{SequenceFieldName}' ob object type '{typeof(TRow).Name}'");

            _idToSequenceMap = new Dictionary<TProp, int?>();
            // Maps ids to their positions, so [7, 3, 9] gives 7→0, 3→1, 9→2, and
            // GetSequenceForValue(3) returns 1.0. A duplicate id makes Dictionary.Add throw.
            for (int i = 0; i < sequencedIds.Count; i++)
            {
                _idToSequenceMap.Add(sequencedIds[i], i);
            }
            var forcePropertyName = forceIncludeProperty?.PropertyPath();
            if (forcePropertyName != null)
            {
                _forcedIncludeProperty = typeof(TRow).GetProperty(forcePropertyName);
                // ForceOnBottom is only taken from the argument when a force property is given;
                // otherwise it stays false.
                ForceOnBottom = forcedOnBottom;
            }
        }

        public bool ForceOnBottom { get; } // ha a bejátszott tétel mindig az aljára kerül

        public string SequenceFieldName { get; }

        public double? GetSequenceForValue(object cellvalue)
        {
            // The cell value must unbox or cast to exactly TProp. The stored int index becomes a
            // double, or null when GetValueForKey gives no value.
            var curval = _idToSequenceMap?.GetValueForKey((TProp)cellvalue);

            return curval.HasValue ? (double)curval.Value : default(double?);
        }

        public double? GetSequenceForRow(object obj)
        {
            var curval = _idToSequenceMap?.GetValueForKey((TProp)_sequencePropertyInfo.GetValue(obj));

            return curval.HasValue ? (double)curval.Value : default(double?);

        }

        public bool IsForcedIncluded(object obj)
        {
            // Gives false when no force property is configured or when the property's value is not
            // a bool.
            return _forcedIncludeProperty?.GetValue(obj) as bool? ?? false;
        }
    }
}
