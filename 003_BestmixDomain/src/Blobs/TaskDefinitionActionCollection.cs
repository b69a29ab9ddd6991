/*
 * Holds the actions of a task definition, optionally filled from a sequence at construction.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
    public class TaskDefinitionActionCollection : BlobValueCollection<TaskDefinitionAction>
    {
        public TaskDefinitionActionCollection()
        {
        }

        public TaskDefinitionActionCollection(IEnumerable<TaskDefinitionAction> content)
        {
            AddRange(content);
        }
    }
}
