/*
 * Tracks, as two sets of typed ids, which sub recipes of a formula need saving and which of those
 * the user should be told about. Each mutator updates both sets together. When the save set
 * changes, it writes a verbose Domain trace that lists the resulting save set, with the caller's
 * member, file and line captured through caller-info attributes. The static copy method gives an
 * included formula the part of the main formula's changes that belongs to formulas reachable from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public class SubFormulaChanges : IMetaModelObject
    {
        /// <summary>
        /// Both sets start empty, and the methods use them without null checks, so they must stay
        /// non-null.
        /// </summary>
        public SubFormulaChanges()
        {
            SubRecipesToSave = new HashSet<NorrorelTypedId>();
            SubRecipesToNotifyUserAbout = new HashSet<NorrorelTypedId>();
        }

        public HashSet<NorrorelTypedId> SubRecipesToSave { get; set; }
        public HashSet<NorrorelTypedId> SubRecipesToNotifyUserAbout { get; set; }

        public void AddChange(NorrorelTypedId recipeTypedId, bool notifyUserAboutChange = false,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // HashSet.Add returns false for an id already present, so the trace is written only
            // for a new entry. For example, AddChange(A) followed by AddChange(A, true) logs once.
            if (SubRecipesToSave.Add(recipeTypedId))
            {
                this.LogSubRecipesToSaveToChanged($"Sub recipe to save added: '{recipeTypedId}'", memberName, sourceFilePath, sourceLineNumber);
            }

            // By this point the id is always in the save set, so the notify set stays a subset of
            // it. In the example above, the second call adds A here.
            if (notifyUserAboutChange) SubRecipesToNotifyUserAbout.Add(recipeTypedId);
        }

        public void SetSubRecipesToSave(IEnumerable<NorrorelTypedId> subRecipeTypedIds,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            SubRecipesToSave.Clear();

            // A null argument leaves the save set empty, and the next step then empties the notify
            // set as well.
            if (subRecipeTypedIds != null) SubRecipesToSave.AddRange(subRecipeTypedIds);

            // Keeps notify a subset of save: notify {A, B} with a new save set {B, C} becomes {B}.
            SubRecipesToNotifyUserAbout.RemoveWhere(x => !SubRecipesToSave.Contains(x));

            // Logged on every call, even when the set ends up unchanged.
            this.LogSubRecipesToSaveToChanged($"Sub recipe to save set.'", memberName, sourceFilePath,
                sourceLineNumber);
        }

        public static void CopySubFormulaChangesFromMainToSubFormula(Formula mainFormula,
            RecipeBase includedFormula, [CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            var formulaTypedIds = new HashSet<NorrorelTypedId>();

            // Walks from the included formula down through material constraints that are recipes,
            // resolving each one through the main formula. The Add check stops at ids already
            // visited, so shared or cyclic sub-formulas are entered only once.
            void DetermineFormulaIds(Formula d, RecipeBase formula, HashSet<NorrorelTypedId> formulaTypedIds)
            {
                if (formulaTypedIds.Add(formula.GetTypedId()))
                {
                    foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.IsRecipeBase))
                    {
                        var subFormula = d.GetSubFormula(materialConstraint.MaterialTypedId);
                        DetermineFormulaIds(d, subFormula, formulaTypedIds);
                    }
                }
            }

            DetermineFormulaIds(mainFormula, includedFormula, formulaTypedIds);

            includedFormula.SubFormulaChanges.SubRecipesToSave.Clear();
            // A join on the ids themselves acts as an intersection: a main save set {A, B, X} with
            // reachable ids {S, A} leaves the included save set as {A}.
            includedFormula.SubFormulaChanges.SubRecipesToSave.AddRange(mainFormula.SubFormulaChanges.SubRecipesToSave
                .Join(formulaTypedIds,
                    x => x,
                    x => x,
                    (x, y) => x));

            includedFormula.SubFormulaChanges.SubRecipesToNotifyUserAbout.Clear();
            // The notify set is filtered the same way, so it stays within the copied save set as
            // long as the main formula's notify set stays within its save set.
            includedFormula.SubFormulaChanges.SubRecipesToNotifyUserAbout.AddRange(
                mainFormula.SubFormulaChanges.SubRecipesToNotifyUserAbout.Join(formulaTypedIds,
                    x => x,
                    x => x,
                    (x, y) => x));

            // Uses the static overload so the trace shows the included formula's new set rather
            // than this instance's.
            LogSubRecipesToSaveToChanged($"Sub recipes to save copied from '{mainFormula.GetTypedId()}' to '{includedFormula.GetTypedId()}'", includedFormula.SubFormulaChanges.SubRecipesToSave, memberName, sourceFilePath, sourceLineNumber);
        }

        public void RemoveAllChanges([CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The count is taken before clearing so the trace can report it. Nothing is logged
            // when the save set was already empty, even if notify entries were cleared.
            int recordsBefore = SubRecipesToSave.Count;

            SubRecipesToSave.Clear();
            SubRecipesToNotifyUserAbout.Clear();

            if (recordsBefore > 0)
            {
                this.LogSubRecipesToSaveToChanged($"{recordsBefore} sub recipe changes cleared", memberName, sourceFilePath, sourceLineNumber);
            }
        }

        public void RemoveChange(NorrorelTypedId recipeTypedId, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Removes the id from both sets, but only a removal from the save set triggers a
            // trace.
            var countRemovedForUpdate = SubRecipesToSave.RemoveWhere(x =>
                x == recipeTypedId);
            SubRecipesToNotifyUserAbout.RemoveWhere(x => x == recipeTypedId);

            if (countRemovedForUpdate > 0)
            {
                this.LogSubRecipesToSaveToChanged($"{countRemovedForUpdate} sub recipe to save removed: '{recipeTypedId}'", memberName, sourceFilePath, sourceLineNumber);
            }
        }

        public void RemoveChanges(HashSet<NorrorelTypedId> formulaTypedIds,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            var countRemovedForUpdate = SubRecipesToSave.RemoveWhere(x => formulaTypedIds.Contains(x));
            SubRecipesToNotifyUserAbout.RemoveWhere(x => formulaTypedIds.Contains(x));

            if (countRemovedForUpdate > 0)
            {
                // The trace lists every given id, including ids that were not present.
                this.LogSubRecipesToSaveToChanged($"{countRemovedForUpdate} sub recipes to save removed: '{string.Join("', '", formulaTypedIds)}'", memberName, sourceFilePath, sourceLineNumber);
            }
        }

        public void RemoveOtherChanges(HashSet<NorrorelTypedId> formulaTypedIds, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Keeps only the given ids: a save set {A, B, C} with the argument {B} leaves {B} and
            // logs a count of 2.
            var countRemovedForUpdate = SubRecipesToSave.RemoveWhere(x => !formulaTypedIds.Contains(x));
            SubRecipesToNotifyUserAbout.RemoveWhere(x => !formulaTypedIds.Contains(x));

            if (countRemovedForUpdate > 0)
                this.LogSubRecipesToSaveToChanged(
                    $"{countRemovedForUpdate} sub recipes to save removed, OTHER than: '{string.Join("', '", formulaTypedIds)}'", memberName, sourceFilePath, sourceLineNumber);
        }

        private void LogSubRecipesToSaveToChanged(string message, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            LogSubRecipesToSaveToChanged(message, this.SubRecipesToSave, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Shared by the instance methods and the static copy. The message ends with the resulting
        /// save set and the caller info.
        /// </summary>
        private static void LogSubRecipesToSaveToChanged(string message, IEnumerable<NorrorelTypedId> newSubRecipesToSave,
            string memberName, string sourceFilePath, int sourceLineNumber)
        {
            string message_ =
                $"SubFormulaChanges: {message}. " +
                $"New SubRecipesToSave: '{string.Join("', '", newSubRecipesToSave)}'. " +
                $"Caller info: {memberName} in {sourceFilePath}:line {sourceLineNumber}.";

            NorrorelTracker.TrackTrace(NorrorelTrackCategory.Domain, message_, NorrorelTrackSeverity.Verbose);
        }
    }
}
