/*
 * Tracks how far a copy of a source customer has got: which entities have been processed, which
 * ration ids were inserted, a running counter, and one flag per stage (recipes, rations, shared
 * users, livestock). IsFinished can only be set when the object is created. The constructor leaves
 * every list null until a caller assigns it.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Domain.Dtos.Customers
{
    public class CopyCustomerProgressInfo
    {
        public CopyCustomerProgressInfo(bool isFinished = false)
        {
            IsFinished = isFinished;
        }

        public int SourceCustomerId { get; set; }

        public List<NorrorelTypedId> ProcessedEntities { get; set; }
        
        public List<CustomerRelationValue> SelectionValues;
        
        public List<int> InsertedRationsIds { get; set; }

        public int ProgressCounter { get; set; }

        public bool IsFinished { get; init; }

        public bool IsFirstCall { get; set; }

        public bool AreRecipesProcessed { get; set; }
        
        public bool AreRationsProcessed { get; set; }
        
        public bool AreSharedUsersProcessed { get; set; }

        public bool IsLivestockProcessed { get; set; }
    }
}
