/*
 * A growable list of diff-patch operations, each holding an operation kind, a path and an optional
 * string value. Callers fill it only through the typed Add…Operation helpers, and the list keeps
 * the order in which operations were added. ToString reports how many operations there are, in
 * total and per kind.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Exceptions;
using System.Text;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.JsonDiffPatch
{
    /// <summary>
    /// Object that represents list of DiffPatch operations
    /// Can be serialized to string/json
    /// </summary>
    public class NorrorelJsonDiffPatch : List<NorrorelJsonDiffPatchOperation>
    {
        /// <summary>
        /// Shared by every public helper, so each entry is built the same way and appended at the
        /// end of the list.
        /// </summary>
        private void AddOperation(NorrorelJsonDiffPatchOperationType operation, string path, string value)
        {
            var diffOperation = new NorrorelJsonDiffPatchOperation();
            diffOperation.Operation = operation;
            diffOperation.Path = path;
            diffOperation.Value = value;
            Add(diffOperation);
        }

        public void AddReplaceOperation(string path, string newValue)
        {
            AddOperation(NorrorelJsonDiffPatchOperationType.replace, path, newValue);
        }

        public void AddAddOperation(string path, string newValue)
        {
            AddOperation(NorrorelJsonDiffPatchOperationType.add, path, newValue);
        }

        public void AddRemoveOperation(string path)
        {
            // A remove needs no payload, so its value is left null.
            AddOperation(NorrorelJsonDiffPatchOperationType.remove, path, null);
        }

        public void AddMoveOperation(string path, int newIndex)
        {
            // For move and swap the value carries the destination index as decimal text, so 3
            // becomes "3", while the path names the item's current position.
            AddOperation(NorrorelJsonDiffPatchOperationType.move, path, newIndex.ToString());
        }

        public void AddSwapOperation(string path, int newIndex)
        {
            AddOperation(NorrorelJsonDiffPatchOperationType.swap, path, newIndex.ToString());
        }

        /// <summary>
        /// Builds a six-line summary: the total, then one count per kind in the fixed order
        /// replace, remove, add, swap, move. Each kind is counted by its own pass over the list.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"NorrorelJsondiffPatch with {Count} operations : ");
            sb.AppendLine($"{this.Count(x => x.Operation == NorrorelJsonDiffPatchOperationType.replace)} Replace");
            sb.AppendLine($"{this.Count(x => x.Operation == NorrorelJsonDiffPatchOperationType.remove)} Remove");
            sb.AppendLine($"{this.Count(x => x.Operation == NorrorelJsonDiffPatchOperationType.add)} Add");
            sb.AppendLine($"{this.Count(x => x.Operation == NorrorelJsonDiffPatchOperationType.swap)} Swap");
            sb.AppendLine($"{this.Count(x => x.Operation == NorrorelJsonDiffPatchOperationType.move)} Move");
            return sb.ToString();
        }
    }
}
