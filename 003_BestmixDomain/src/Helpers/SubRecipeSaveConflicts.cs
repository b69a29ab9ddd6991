using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Tracks sub-recipe entity IDs that have already been saved during a single project save,
    /// and records a warning for each subsequent parent that also includes the same sub-recipe.
    /// </summary>
    public class SubRecipeSaveConflicts
    {
        // Maps each sub-recipe's NorrorelTypedId → the domain key of the parent that saved it first this session.
        private readonly Dictionary<NorrorelTypedId, string> _savedSubRecipes = new Dictionary<NorrorelTypedId, string>();

        // Warnings accumulated during this save session. Each entry is a human-readable string
        // describing one conflict.
        private readonly List<string> _warnings = new List<string>();

        /// <summary>
        /// Returns true and adds a warning if this sub-recipe was already saved by a parent.
        /// Returns false (no action) if this sub-recipe was not saved yet.
        /// </summary>
        public bool TryRecord(NorrorelTypedId typedId, string subRecipeDomainKey, string currentParentDomainKey)
        {
            // Only looks up the sub-recipe and never records it, so RegisterSaved must be called
            // after the first save; otherwise every later parent passes unnoticed.
            if (!_savedSubRecipes.TryGetValue(typedId, out string firstParentDomainKey))
            {
                return false;
            }

            // One warning is added per later parent, so a sub-recipe shared by three parents
            // yields two warnings.
            _warnings.Add($"Sub-recipe '{subRecipeDomainKey}' was edited in '{currentParentDomainKey}' but had already been saved by '{firstParentDomainKey}' in this project save.");
            return true;
        }

        public void RegisterSaved(NorrorelTypedId typedId, string parentDomainKey)
        {
            // TryAdd keeps the first parent, so later registrations of the same id never overwrite
            // the parent named in warnings.
            _savedSubRecipes.TryAdd(typedId, parentDomainKey);
        }

        public IReadOnlyList<string> Warnings => _warnings;
    }
}
