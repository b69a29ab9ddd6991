/*
 * Overwritable collection of external ratio overview rows that adds lookup by typed constraint id
 * on top of the base domain-key lookup.
 */
using System.Collections.Generic;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;

using Bestmix.Domain.NorrorelEnums;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendExternalRatioOverviewRowCollection : OverwritableCollection<RecipeMultiblendExternalRatioOverviewRow>
    {
        public RecipeMultiblendExternalRatioOverviewRowCollection()
        {
        }

        public RecipeMultiblendExternalRatioOverviewRowCollection(IEnumerable<RecipeMultiblendExternalRatioOverviewRow> items) : base(items)
        {
        }

        public RecipeMultiblendExternalRatioOverviewRow Find(NorrorelTypedId constraintTypedId)
        {
            // A temporary row is built only to reuse the row's DomainKey formula, so a typed id
            // with the same Id and type name produces exactly the key stored rows report.
            var domainKey = new RecipeMultiblendExternalRatioOverviewRow { Id = constraintTypedId.Id, ConstraintTypeName = constraintTypedId.DomainTypeName }.DomainKey;
            return GetByDomainKey(domainKey);
        }
    }
}
