/*
 * Carries an archive request: a domain type name, the ids of the entities of that type, and a flag
 * that sets or clears their archived state.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Common
{
    public class ArchiveArg : CustomFunctionArgument
    {
        public ArchiveArg(string domainType, IEnumerable<int> entitiesIds, bool setArchive)
        {
            DomainType = domainType;
            // The sequence is kept as given and not copied into a list, so a deferred query is run
            // again each time it is enumerated.
            ArchiveEntitiesIds = entitiesIds;
            SetArchive = setArchive;
        }

        public string DomainType { get; set; }
        public IEnumerable<int> ArchiveEntitiesIds { get; set; }
        public bool SetArchive { get; set; }
    }
}
