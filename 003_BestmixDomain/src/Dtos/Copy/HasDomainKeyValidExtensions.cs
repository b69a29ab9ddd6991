using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.Dtos.Copy;

public static class HasDomainKeyValidExtensions
{
    /// <summary>
    /// Marks every item whose normalized key occurs more than once as invalid, including the first
    /// of each group. It never sets the flag back to true, so callers must reset it before a new
    /// check.
    /// </summary>
    public static void FindDomainKeyDuplicates<THasDomainKeyValid>(this ICollection<THasDomainKeyValid> items)
        where THasDomainKeyValid : class, IHasDomainKeyValid
    {
        // Group items by normalized domain key, then list the ones with more than one item in the group
        var listOfLists = items.GroupBy(x => x.EntityDomainKey.NormalizeDomainKey()).ToList().Where(g => g.Count() > 1).ToList();

        // Flatten the list of lists and loop through
        foreach (var item in listOfLists.SelectMany(group => group))
        {
            item.IsDomainKeyValid = false; // Mark the items in the list as invalid
        }
    }
    
}
