/*
 * Tracks FormulaChanges flags per recipe id in a dictionary that keeps only recipes with at least
 * one flag set, and locks on that dictionary for every read and write. MakeDirty adds flags.
 * ClearDirty removes flags from one recipe, and ClearDirtyOnAll removes them from every recipe. An
 * entry is deleted once its flags reach None, so key presence alone means something is dirty. Each
 * successful mutation raises FormulaChanged after the lock is released. Reset empties the map
 * without an event.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Domain.Trackers.Formula
{
    public class FormulaChangesTracker
    {
        public event EventHandler<FormulaChangedEventArgs> FormulaChanged;

        /// <summary>
        /// Invariant: no stored value is ever FormulaChanges.None, because the clearing methods
        /// remove the key instead of storing None.
        /// </summary>
        readonly Dictionary<int, FormulaChanges> _recipesWithChanges;

        public FormulaChangesTracker()
        {
            _recipesWithChanges = new Dictionary<int, FormulaChanges>();
        }

        /// <summary>
        /// Called only while the caller already holds the dictionary lock.
        /// </summary>
        bool HasChanges(int recipeId)
        {
            return _recipesWithChanges.ContainsKey(recipeId);
        }

        /// <summary>
        /// Enum.HasFlag requires every requested flag to be present. Stored A|B with request A|C
        /// gives false.
        /// </summary>
        public bool IsDirty(int recipeId, FormulaChanges changes)
        {
            lock (_recipesWithChanges)
            {
                if (!HasChanges(recipeId) || changes == FormulaChanges.None)
                {
                    return false;
                }

                var curChanges = _recipesWithChanges.GetValueForKey(recipeId);

                return curChanges.HasFlag(changes);
            }
        }

        /// <summary>
        /// Uses the same all-flags test as IsDirty, applied across every recipe, and stops at the
        /// first match.
        /// </summary>
        public bool HasDirty(FormulaChanges changes)
        {
            if (changes == FormulaChanges.None)
            {
                return false;
            }

            lock (_recipesWithChanges)
            {
                foreach (FormulaChanges curChanges in _recipesWithChanges.Values)
                {
                    if (curChanges.HasFlag(changes))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool ClearDirty(int recipeId, FormulaChanges changes)
        {
            var result = false;

            var newChanges = FormulaChanges.None;
            var currentChanges = changes;
            lock (_recipesWithChanges)
            {
                if (!HasChanges(recipeId) || changes == FormulaChanges.None)
                {
                    return false;
                }

                // currentChanges keeps the value from before clearing and is reported as
                // PreviousChanges.
                currentChanges = newChanges = _recipesWithChanges.GetValueForKey(recipeId);

                // Flags are removed only when all requested flags are present. Stored A|B with
                // request A|C returns false and raises nothing. Stored A|B with request A leaves B
                // stored, and the event reports current B and previous A|B.
                if (newChanges.HasFlag(changes))
                {              
                    newChanges &= (~changes);                 
                    if (newChanges == FormulaChanges.None)
                    {
                        _recipesWithChanges.Remove(recipeId);
                    }
                    else
                    {
                        _recipesWithChanges[recipeId] = newChanges;
                    }

                    result = true;
                }
            }

            if (result)
            {
                FormulaChanged?.Invoke(this, new FormulaChangedEventArgs(recipeId, changes, newChanges, currentChanges));
            }
            return result;
        }

        public bool ClearDirtyOnAll(FormulaChanges changes)
        {
            if (changes == FormulaChanges.None)
            {
                return false;
            }

            var result = false;

            lock (_recipesWithChanges)
            {
                FormulaChanges keepChanges = ~changes;

                // Iterates over a clone because entries are removed or reassigned inside the loop,
                // and doing that to the live dictionary would break its enumeration.
                foreach (KeyValuePair<int, FormulaChanges> kvp in _recipesWithChanges.Clone())
                {
                    FormulaChanges curChanges = kvp.Value;

                    // Unlike ClearDirty, any overlap is enough here. Stored A|B with request A|C
                    // becomes B.
                    if ((curChanges & changes) != 0)
                    {
                        curChanges &= keepChanges;

                        if (curChanges == FormulaChanges.None)
                        {
                            _recipesWithChanges.Remove(kvp.Key);
                        }
                        else
                        {
                            _recipesWithChanges[kvp.Key] = curChanges;
                        }

                        result = true;
                    }
                }
            }

            if (result)
            {
                // One event covers the whole sweep. It reports recipe id -1, CurrentChanges None
                // and PreviousChanges equal to the request, rather than per-recipe values.
                FormulaChanged?.Invoke(this, new FormulaChangedEventArgs(-1, changes, FormulaChanges.None, changes));
            }
            return result;
        }

        public bool MakeDirty(int recipeId, FormulaChanges changes)
        {
            if (changes == FormulaChanges.None)
            {
                return false;
            }

            var result = false;
            var newChanges = changes;
            var current = FormulaChanges.None;
            lock (_recipesWithChanges)
            {
                // The first flags for a recipe create its entry, and the previous value is
                // reported as None.
                if (!HasChanges(recipeId))
                {
                    _recipesWithChanges[recipeId] = newChanges;
                    result = true;
                }
                else
                {
                    current = newChanges = _recipesWithChanges.GetValueForKey(recipeId);

                    // Flags are merged only when not all of the requested ones are present. Stored
                    // A with request A|B becomes A|B and returns true. Stored A|B with request A
                    // returns false and raises nothing.
                    if (!newChanges.HasFlag(changes))
                    {
                        newChanges |= changes;
                        _recipesWithChanges[recipeId] = newChanges;

                        result = true;
                    }
                }
            }

            if (result)
            {
                FormulaChanged?.Invoke(this, new FormulaChangedEventArgs(recipeId, changes, newChanges, current));
            }
            return result;
        }

        /// <summary>
        /// Empties every entry without raising FormulaChanged.
        /// </summary>
        public void Reset()
        {
            lock (_recipesWithChanges)
            {
                _recipesWithChanges.Clear();
            }
        }
    }
}
