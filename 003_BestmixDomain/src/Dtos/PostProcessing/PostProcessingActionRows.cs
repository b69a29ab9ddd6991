/*
 * Collects post-processing action rows split into main-level and sub-level lists, both created
 * empty and never replaced, so callers fill them in place or merge another instance in with
 * AddRange, which appends both of its lists.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.PostProcessing
{
    public sealed class PostProcessingActionRows
    {
        public PostProcessingActionRows()
        {
            MainLevelActionRows = new List<PostProcessingActionRow>();
            SubLevelActionRows = new List<PostProcessingActionRow>();
        }

        public List<PostProcessingActionRow> MainLevelActionRows { get; }

        public List<PostProcessingActionRow> SubLevelActionRows { get; }

        public void AddRange(PostProcessingActionRows rows)
        {
            MainLevelActionRows.AddRange(rows.MainLevelActionRows);
            SubLevelActionRows.AddRange(rows.SubLevelActionRows);
        }
    }
}
